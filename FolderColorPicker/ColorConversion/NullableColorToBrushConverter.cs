/*
 * Converts a possibly missing System.Drawing.Color into a new WPF SolidColorBrush with the same
 * ARGB values, and falls back to white when no color is bound.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Data;
using System.Drawing.Imaging;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows;

namespace ColorConversion
{
    public sealed class NullableColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // "as Color?" gives null both for a null value and for a value of any other type, so
            // neither case throws and both get white.
            var color = value as System.Drawing.Color?;
            if (!color.HasValue)
            {
                // Brushes.White is a shared frozen brush, so the same object is returned on every
                // fallback.
                return System.Windows.Media.Brushes.White;
            }

            var drawingColor = color.Value;
            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
