using System.Globalization;

namespace ElbeTor.DalriTor.UI.Localization
{
    /// <summary>
    /// The plural texts of <see cref="Texts.Current"/> as PluralRule reads them: each property
    /// name ends in the plural key of its form (PluralForm0 = one, PluralForm1 = few or other,
    /// PluralForm2 = many), and the rule of the current UI culture.
    /// </summary>
    public static class PluralTexts
    {
        /// <summary>
        /// Each case constant gives the form suffix to read for one case index of a rule. For rules
        /// 1 and 2, case 0 reads PluralForm1 and case 1 reads PluralForm0, so their case order is
        /// the reverse of the form order.
        /// </summary>
        public const string PluralRule0 = "PluralForm0";
        public const string PluralRule1Case0 = "PluralForm1";
        public const string PluralRule1Case1 = "PluralForm0";
        public const string PluralRule2Case0 = "PluralForm1";
        public const string PluralRule2Case1 = "PluralForm0";
        /// <summary>
        /// For CMPluralRule7 and CMPluralRule9 the case index and the form index are the same.
        /// </summary>
        public const string CMPluralRule7Case0 = "PluralForm0";
        public const string CMPluralRule7Case1 = "PluralForm1";
        public const string CMPluralRule7Case2 = "PluralForm2";
        public const string CMPluralRule9Case0 = "PluralForm0";
        public const string CMPluralRule9Case1 = "PluralForm1";
        public const string CMPluralRule9Case2 = "PluralForm2";

        /// <summary>Suffix after every plural key (none).</summary>
        public const string PluralKeySuffix = "";

        /// <summary>
        /// These hold the int values of PluralForms members, so they compare directly with
        /// PluralRule. Languages that share a rule share a value: Russian and Croatian/Serbian use
        /// rule 7, the others rule 9.
        /// </summary>
        public const int RussianPluralRule = (int)PluralForms.CMPluralRule7;
        public const int SlovenianRomanianPluralRule = (int)PluralForms.CMPluralRule9;
        public const int CzechSlovakPluralRule = (int)PluralForms.CMPluralRule9;
        public const int CroatianSerbianPluralRule = (int)PluralForms.CMPluralRule7;
        public const int PolishPluralRule = (int)PluralForms.CMPluralRule9;

        /// <summary>
        /// One form for languages without plural (Chinese, Japanese, Korean), else one and other.
        /// </summary>
        public static int PluralRule
        {
            get
            {
                // This is read on every access, so a change of CurrentUICulture takes effect at
                // once. Every language other than zh, ja and ko gets CMPluralRule1.
                var language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                return (int)(language == "zh" || language == "ja" || language == "ko" ? PluralForms.CMPluralRule0 : PluralForms.CMPluralRule1);
            }
        }

        /// <summary>
        /// Each access goes through Texts.Current, so these show the latest LoadLocalization and
        /// are null before it. The attributes match those of the Texts properties they forward.
        /// </summary>
        [Ignore(OuterText = true)]
        public static string TimeReminder_PluralForm0 { get { return Texts.Current.ViewTitle_TimeReminder_PluralForm0; } }
        [Ignore(OuterText = true)]
        public static string TimeReminder_PluralForm1 { get { return Texts.Current.ViewTitle_TimeReminder_PluralForm1; } }
        [Ignore(OuterText = true)]
        public static string TimeReminder_PluralForm2 { get { return Texts.Current.ViewTitle_TimeReminder_PluralForm2; } }

        [Ignore(InnerText = true), LocalisationType(Days = true)]
        public static string DaysReminder_PluralForm0 { get { return Texts.Current.ViewTitle_DaysReminder_PluralForm0; } }
        [Ignore(InnerText = true), LocalisationType(Days = true)]
        public static string DaysReminder_PluralForm1 { get { return Texts.Current.ViewTitle_DaysReminder_PluralForm1; } }
        [Ignore(InnerText = true), LocalisationType(Days = true)]
        public static string DaysReminder_PluralForm2 { get { return Texts.Current.ViewTitle_DaysReminder_PluralForm2; } }

        [Ignore(InnerText = true), LocalisationType(Hours = true)]
        public static string HoursReminder_PluralForm0 { get { return Texts.Current.ViewTitle_HoursReminder_PluralForm0; } }
        [Ignore(InnerText = true), LocalisationType(Hours = true)]
        public static string HoursReminder_PluralForm1 { get { return Texts.Current.ViewTitle_HoursReminder_PluralForm1; } }
        [Ignore(InnerText = true), LocalisationType(Hours = true)]
        public static string HoursReminder_PluralForm2 { get { return Texts.Current.ViewTitle_HoursReminder_PluralForm2; } }
    }

    /// <summary>
    /// The current UI language and the languages with their own plural rules.
    /// </summary>
    public static class PluralCultures
    {
        /// <summary>
        /// These are two-letter codes, compared with CurrentCulture below.
        /// </summary>
        public static readonly string[] CurrentRussianCultures = { "ru", "uk", "be" };
        public const string Slovenian = "sl";
        public const string Romanian = "ro";
        public const string Czech = "cs";
        public const string Slovak = "sk";
        public const string Croatian = "hr";
        public const string Serbian = "sr";
        public const string Polish = "pl";

        /// <summary>
        /// This reads CurrentUICulture, not CurrentCulture, on every call. It gives two-letter
        /// codes such as "ru".
        /// </summary>
        public static string CurrentCulture
        {
            get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName; }
        }
    }
}
