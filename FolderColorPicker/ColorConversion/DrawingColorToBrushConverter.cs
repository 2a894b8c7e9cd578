/*
 * Converts a bound System.Drawing.Color into a frozen WPF SolidColorBrush with the same A, R, G
 * and B bytes; for example, (128, 255, 0, 0) becomes a half-transparent red. Only one direction is
 * supported.
 */
using System;
using System.Drawing;
using System.Windows.Data;
using System.Windows.Media;

namespace ColorConversion
{
    public sealed class DrawingColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Unboxing throws for null or for any value that is not a System.Drawing.Color;
                // the catch below turns that into a null result.
                var dcolor = (System.Drawing.Color)(value);
                
                var brush = new SolidColorBrush(new System.Windows.Media.Color
                {
                    A = dcolor.A,
                    R = dcolor.R,
                    G = dcolor.G,
                    B = dcolor.B,
                });

                if (brush.CanFreeze) //for perfomance optimization
                {
                    // Once frozen, the brush is read-only and can also be used from threads other
                    // than the one that created it.
                    brush.Freeze();
                }
                
                return brush;
            }
            catch
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
