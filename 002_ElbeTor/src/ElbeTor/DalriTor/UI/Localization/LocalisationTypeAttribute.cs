using System;

namespace ElbeTor.DalriTor.UI.Localization
{
    /// <summary>
    /// Marker only; the shown code never reads Hours or Days.
    /// </summary>
    public class LocalisationTypeAttribute : Attribute
    {
        public bool Hours { get; set; }
        public bool Days { get; set; }
    }
}
