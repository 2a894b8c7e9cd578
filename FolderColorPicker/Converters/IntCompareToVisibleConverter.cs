using System;
using System.Windows.Data;

namespace FolderColorPicker.Converters
{
    public sealed class IntCompareToVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing or non-int value gives null, which never equals the parameter, so the
            // element is collapsed.
            int? i = value as int?;
            int e;
            // If the parameter fails to parse, e is 0, so a value of 0 still matches and shows
            // Visible.
            var canParse = Int32.TryParse(parameter != null ? parameter.ToString() : null, out e);

            if (i.Equals(e))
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
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
