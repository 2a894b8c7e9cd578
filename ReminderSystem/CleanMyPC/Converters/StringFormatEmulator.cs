using System;
using System.Globalization;
using System.Linq;

namespace CleanMyPC.Converters
{
    /// <summary>
    /// string.Format over a list of values: values[0] is the format and the rest are its
    /// arguments. Arguments the format does not name are ignored.
    /// </summary>
    public class StringFormatEmulator
    {
        public static readonly StringFormatEmulator Instance = new StringFormatEmulator();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(culture ?? CultureInfo.CurrentCulture, System.Convert.ToString(values[0]), values.Skip(1).ToArray());
        }
    }
}
