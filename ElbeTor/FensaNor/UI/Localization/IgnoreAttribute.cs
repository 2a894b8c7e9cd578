/*
 * Attribute carrying two flags, InnerText and OuterText, both false unless set.
 */
using System;

namespace ElbeTor.FensaNor.UI.Localization
{
    public class IgnoreAttribute : Attribute
    {
        public bool InnerText { get; set; }

        public bool OuterText { get; set; }
    }
}
