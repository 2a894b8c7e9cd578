/*
 * Enables adding a color name only when the bound text is non-empty and
 * ColorCollection.Collection.ContainsName reports it as not yet present.
 */
using ColorConversion;
using System;
using System.Windows.Data;

namespace FolderColorPicker.Converters
{
    public sealed class AddButtonEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any bound object is compared by its ToString text; null stays null and so gives
            // false.
            string name = value != null ? value.ToString() : null;
            return !string.IsNullOrEmpty(name) && !ColorCollection.Collection.ContainsName(name);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning UnsetValue tells the binding to write nothing back to the source.
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
