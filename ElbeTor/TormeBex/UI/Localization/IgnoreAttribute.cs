using System;

namespace ElbeTor.TormeBex.UI.Localization
{
    /// <summary>
    /// Use InnerText (or OuterText) for the member which must not change by language (use OuterText to ignore InnerText)
    /// </summary>
    internal class IgnoreAttribute : Attribute
    {        
        /// <summary>
        /// Both flags are false unless set where the attribute is applied.
        /// </summary>
        public bool InnerText { get; set; }
        public bool OuterText { get; set; }
    } 
}
