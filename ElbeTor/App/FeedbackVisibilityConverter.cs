/*
 * Chooses a Visibility from a FeedbackTypes value and an optional string parameter. Three states
 * listed by ConstantTable entries form one group, and every other state forms a second group.
 * Within each group, a parameter that BorderSwatch matches against a StringTable entry selects one
 * Visibility, and any other parameter selects the other. Converting back always throws.
 */
using ElbeTor.FensaNor.API;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace App
{
    class FeedbackVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var state = FeedbackTypesCast.Unbox(value);
            if ((int)state == ConstantTable.GetInt32(2292) || (int)state == ConstantTable.GetInt32(2296) || (int)state == ConstantTable.GetInt32(2300))
            {
                // A null parameter skips the string comparison and selects the second Visibility
                // of the group.
                return (parameter != null && BorderSwatch.Invoke(InstanceHolder088.AsString(parameter), StringTable.GetString(8206)))
                    ? (Visibility)(byte)ConstantTable.GetInt32(2304)
                    : (Visibility)(byte)ConstantTable.GetInt32(2308);
            }

            return (parameter != null && BorderSwatch.Invoke(InstanceHolder088.AsString(parameter), StringTable.GetString(8206)))
                ? (Visibility)(byte)ConstantTable.GetInt32(2312)
                : (Visibility)(byte)ConstantTable.GetInt32(2316);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw PoolSwatch.Invoke();
        }
    }
}
