/*
 * Builds a localized text for a count of days or hours. It first picks a plural rule for the
 * current culture, then a key suffix from the count, then scans the public static properties of
 * PluralTexts by reflection for two format strings. One is flagged as a key postfix and filtered
 * by days or hours. The other is flagged as a result postfix. The count is formatted into the
 * first string, and that text is formatted into the second.
 */
using System;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace ElbeTor.DalriTor.UI.Localization
{
    public class PluralRule
    {
        public static string GetPluralStringForDays(int daysCount, bool useDays = true, bool useHours = false)
        {
            // This is the default rule. The culture checks below override it, and the first match
            // wins.
            var pluralRule = (PluralForms) PluralTexts.PluralRule;
            if (PluralCultures.CurrentRussianCultures.Contains(PluralCultures.CurrentCulture))
            {
                pluralRule = (PluralForms) PluralTexts.RussianPluralRule;
            }
            else if (PluralCultures.CurrentCulture == PluralCultures.Slovenian ||
                     PluralCultures.CurrentCulture == PluralCultures.Romanian)
            {
                pluralRule = (PluralForms) PluralTexts.SlovenianRomanianPluralRule;
            }
            else if (PluralCultures.CurrentCulture == PluralCultures.Czech ||
                     PluralCultures.CurrentCulture == PluralCultures.Slovak)
            {
                pluralRule = (PluralForms) PluralTexts.CzechSlovakPluralRule;
            }
            else if (PluralCultures.CurrentCulture == PluralCultures.Croatian ||
                     PluralCultures.CurrentCulture == PluralCultures.Serbian)
            {
                pluralRule = (PluralForms) PluralTexts.CroatianSerbianPluralRule;
            }
            else if (PluralCultures.CurrentCulture == PluralCultures.Polish)
            {
                pluralRule = (PluralForms) PluralTexts.PolishPluralRule;
            }

            // Any rule value not handled by the switch keeps this PluralRule0 key.
            string pluralKey = PluralTexts.PluralRule0;
            switch (pluralRule)
            {
                case PluralForms.CMPluralRule0:
                    pluralKey = PluralTexts.PluralRule0;
                    break;
                case PluralForms.CMPluralRule1:
                    pluralKey = daysCount == 1
                        ? PluralTexts.PluralRule1Case1
                        : PluralTexts.PluralRule1Case0;
                    break;
                case PluralForms.CMPluralRule2:
                    // There is no lower bound, so 0, 1 and negative counts also take Case1. For
                    // example, 3 gives Case1 and 5 gives Case0.
                    pluralKey = daysCount <= 4
                        ? PluralTexts.PluralRule2Case1
                        : PluralTexts.PluralRule2Case0;
                    break;
                case PluralForms.CMPluralRule7:
                    // Examples: 21 gives Case0 (21 % 10 = 1, 21 % 100 = 21), 22 gives Case1, 12
                    // gives Case2 because 12 % 100 falls in 10 to 19, and 11 gives Case2.
                    pluralKey = (daysCount % 10 == 1) && (daysCount % 100 != 11)
                        ? PluralTexts.CMPluralRule7Case0
                        : ((daysCount % 10 >= 2) && (daysCount % 10 <= 4) && ((daysCount % 100 < 10) || (daysCount % 100 >= 20))
                            ? PluralTexts.CMPluralRule7Case1
                            : PluralTexts.CMPluralRule7Case2);
                    break;
                case PluralForms.CMPluralRule9:
                    // Unlike rule 7, only the plain value counts: 1 gives Case0, 3 gives Case1,
                    // and 0, 5 and 22 give Case2.
                    pluralKey = daysCount == 1 ? PluralTexts.CMPluralRule9Case0 : (((daysCount >= 2) && (daysCount <= 4)) ? PluralTexts.CMPluralRule9Case1 : PluralTexts.CMPluralRule9Case2);
                    break;
            }
            string keyResult = "";
            string resultValue = "";

            // The reflection scan runs on every call.
            var propertyInfos = typeof(PluralTexts).GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            for (var i = 0; i < propertyInfos.Length; i++)
            {
                var propertyInfo = propertyInfos[i];
                var propertyAttributes = propertyInfo.GetCustomAttributes(typeof(IgnoreAttribute), true) as object[] ?? new object[] {};
                
                var typeAttributes = propertyInfo.GetCustomAttributes(typeof(LocalisationTypeAttribute), true) as object[] ?? new object[] {};

                // Properties without IgnoreAttribute are skipped, and only the first attribute of
                // each kind is read.
                if (propertyAttributes.Any())
                {

                    var propertyAttribute = propertyAttributes[0] as IgnoreAttribute;
                    var typeAttribute = typeAttributes.Any()
                        ? typeAttributes[0] as LocalisationTypeAttribute
                        : null;
                    if (propertyAttribute != null)
                    {
                        // A key string matches only when UseDays and UseHours both equal the
                        // arguments and the name ends with pluralKey plus PluralKeySuffix. If
                        // several match, the last one in reflection order wins.
                        if (propertyAttribute.IsPluralKeyPostfix && typeAttribute != null)
                            if (typeAttribute.UseDays == useDays && typeAttribute.UseHours == useHours && propertyInfo.Name.EndsWith(pluralKey + PluralTexts.PluralKeySuffix))
                            {
                                keyResult = Convert.ToString(propertyInfo.GetValue(null, null));
                            }
                        // The result string needs no LocalisationTypeAttribute, so days and hours
                        // share it.
                        if (propertyAttribute.IsPluralResultPostfix && propertyInfo.Name.EndsWith(pluralKey + PluralTexts.PluralKeySuffix))
                        {
                            resultValue = Convert.ToString(propertyInfo.GetValue(null, null));
                        }
                    }

                }
            }
            // If no key property matched, keyResult stays empty, and an empty result is returned
            // unless the result string is fixed text.
            keyResult = string.Format(keyResult, daysCount);
            // The result template receives the already formatted count text as its {0} argument.
            resultValue = string.Format(resultValue, keyResult);
            return resultValue;
        }
    }
}
