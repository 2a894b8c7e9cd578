/*
 * Maps a FeedbackTypes value to a Visibility for one-way WPF bindings: the value matching one
 * ConstantTable entry gets one Visibility, and every other value gets another.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace App
{
    class FeedbackTypeVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((int)FeedbackTypesCast.Unbox(value) == ConstantTable.GetInt32(2280))
                ? (Visibility)(byte)ConstantTable.GetInt32(2284)
                : (Visibility)(byte)ConstantTable.GetInt32(2288);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding back is unsupported, so this throws the exception that PoolSwatch.Invoke
            // returns.
            throw PoolSwatch.Invoke();
        }
    }
}
