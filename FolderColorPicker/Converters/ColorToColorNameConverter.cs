/*
 * Shows a name for a bound System.Drawing.Color by asking the shared ColorNameResolver, or empty
 * text when no color is bound.
 */
using ColorConversion;
using System;
using System.Drawing;
using System.Windows.Data;

namespace FolderColorPicker.Converters
{
    public sealed class ColorToColorNameConverter : IValueConverter
    {
        /// <summary>
        /// Public and static, so every converter instance uses the same resolver and other code can
        /// replace it.
        /// </summary>
        public static ColorNameResolver Resolver = new ColorNameResolver();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value or a value of another type gives an empty string instead of an
            // exception.
            var color = value as Color?;
            if (!color.HasValue)
            {
                return string.Empty;
            }

            return Resolver.GetColorName(color.Value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
