/*
 * Holds a marker attribute with two flags, a JSON-mapped record of four launch values, and a WPF
 * value converter that turns an option kind plus a string parameter into a Visibility. The
 * converter unboxes the bound value, compares the parameter with a table string chosen for that
 * kind, and returns a default Visibility when nothing matches. It works one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using Newtonsoft.Json;

namespace App
{
    #region Global

    internal class TextPlacementAttribute : Attribute
    {
        public bool InnerText { get; set; }

        public bool OuterText { get; set; }
    }

    [Newtonsoft.Json.JsonObject]
    internal class LaunchState
    {
        [JsonProperty("dm_launch_count")]
        internal int dm_launch_count { get; set; }

        [JsonProperty("dm_activation_status")]
        internal int dm_activation_status { get; set; }

        /// <summary>
        /// A null value is skipped when this record is serialized, and a JSON null is ignored when
        /// it is read back.
        /// </summary>
        [JsonProperty("dm_trial_info", NullValueHandling = NullValueHandling.Ignore)]
        internal StateValue dm_trial_info { get; set; }

        [JsonProperty("dm_is_install")]
        internal int dm_is_install { get; set; }
    }

    internal class VisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            var kind = RawValueCast.Unbox(value);
            // A null parameter becomes empty text, so each comparison still runs without a null
            // check.
            var arg = parameter != null ? InstanceHolder088.AsString(parameter) : "";
            switch (kind)
            {
                case OptionKind.FirstOption:
                    if (BorderSwatch.TextEquals(arg, StringTable.Get(2541)))
                    {
                        return (Visibility)(byte)ConstantTable.Value(576);
                    }
                    // Each break on a mismatch falls through to the shared default return below.
                    break;
                case OptionKind.SecondOption:
                    if (BorderSwatch.TextEquals(arg, StringTable.Get(2552)))
                    {
                        return (Visibility)(byte)ConstantTable.Value(580);
                    }
                    break;
                case OptionKind.ThirdOption:
                    if (BorderSwatch.TextEquals(arg, StringTable.Get(2565)))
                    {
                        return (Visibility)(byte)ConstantTable.Value(584);
                    }
                    break;
            }
            // Reached for any kind outside the three cases, or when the parameter does not match
            // that kind's string.
            return (Visibility)(byte)ConstantTable.Value(588);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            // Always throws, so a two-way binding fails when it writes back through this
            // converter.
            throw PoolSwatch.CreateException();
        }
    }

    #endregion
}
