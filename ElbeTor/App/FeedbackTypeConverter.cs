/*
 * Converts a bound FeedbackTypes value to an integer for WPF bindings by subtracting a
 * ConstantTable entry from its underlying value, and converts back by adding another entry and
 * casting to FeedbackTypes.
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
    class FeedbackTypeConverter : IValueConverter
    {
        public FeedbackTypeConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)FeedbackTypesCast.Unbox(value) - ConstantTable.GetInt32(2272);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value goes through ToolbarSwatch.Invoke before the offset is added.
            return (FeedbackTypes)(ToolbarSwatch.Invoke(value) + ConstantTable.GetInt32(2276));
        }
    }
}
