/*
 * Shows an element only when the bound integer equals the number given as ConverterParameter text.
 */
using System;
using System.Windows.Data;

namespace FolderColorPicker.Converters
{
    public sealed class IntCompareToVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int? number = value as int?;
            int expected;
            // If the parameter fails to parse, expected is 0, so a value of 0 still matches and
            // shows Visible.
            Int32.TryParse(parameter != null ? parameter.ToString() : null, out expected);

            // Nullable Equals is false when number is null, so a null or non-int value such as a
            // long is collapsed. Example: value 3 with parameter "3" gives Visible, while value 2
            // gives Collapsed.
            if (number.Equals(expected))
            {
                return System.Windows.Visibility.Visible;
            }
            else
            {
                return System.Windows.Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // UnsetValue makes the binding skip writing back to the source.
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
