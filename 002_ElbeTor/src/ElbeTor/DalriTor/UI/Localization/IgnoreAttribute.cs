using System;

namespace ElbeTor.DalriTor.UI.Localization
{
    /// <summary>
    /// Marker only; the shown code never reads InnerText or OuterText.
    /// </summary>
    public class IgnoreAttribute : Attribute
    {
        public bool InnerText { get; set; }
        public bool OuterText { get; set; }
    }
}
