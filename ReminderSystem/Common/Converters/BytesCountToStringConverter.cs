using System;
using System.Globalization;

namespace Common.Converters
{
    /// <summary>
    /// Shows a byte count in the largest unit that keeps it at or above 1, with one decimal:
    /// 1536 gives "1.5 KB", 5767168 gives "5.5 MB".
    /// </summary>
    public class BytesCountToStringConverter
    {
        public static readonly BytesCountToStringConverter Instance = new BytesCountToStringConverter();

        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// value is the byte count. A null culture means the current culture.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var size = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            var unit = 0;

            while (size >= 1024 && unit < Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            return string.Format(culture ?? CultureInfo.CurrentCulture, "{0:0.#} {1}", size, Units[unit]);
        }
    }
}
