using System;

namespace ElbeTor.DalriTor.UI.Localization
{
    /// <summary>
    /// Texts.LoadLocalization skips the marked texts; PluralRule reads InnerText as the count
    /// phrase ("{0} days") and OuterText as the sentence around it ("{0} left").
    /// </summary>
    public class IgnoreAttribute : Attribute
    {
        public bool InnerText { get; set; }
        public bool OuterText { get; set; }

        public bool IsPluralKeyPostfix { get { return InnerText; } }
        public bool IsPluralResultPostfix { get { return OuterText; } }
    }
}
