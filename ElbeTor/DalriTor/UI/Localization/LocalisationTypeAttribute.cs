using System;

namespace ElbeTor.DalriTor.UI.Localization
{
    /// <summary>
    /// Whether a count phrase counts days or hours; PluralRule reads them as UseDays/UseHours.
    /// </summary>
    public class LocalisationTypeAttribute : Attribute
    {
        public bool Hours { get; set; }
        public bool Days { get; set; }

        public bool UseDays { get { return Days; } }
        public bool UseHours { get { return Hours; } }
    }
}
