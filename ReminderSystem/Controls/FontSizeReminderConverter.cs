using System;
using System.Globalization;

namespace ReminderSystem.Controls
{
    using System.Windows.Data;

    using CleanMyPC.Common;

    public class FontSizeReminderConverter : IValueConverter
    {
        /// <summary>
        /// parameter is the base font size; if it cannot be parsed, 34.0 is used.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isParsingSuccessful = double.TryParse((string)parameter, out var size);
            size = isParsingSuccessful ? size : 34.0;

            try
            {
                // These languages get text 9 points smaller, for example 34 becomes 25.
                switch (UserSettings.Current.InterfaceLanguage)
                {
                    case "Norwegian":
                    case "Spanish":
                    case "German":
                        return size - 9.0;
                }
            }
            catch (Exception)
            {
                // NO LOG HERE, bcuz logger can call translator etc. and its convert for dailyReminder Frame which might be disabled loggger was initialized
            }

            return size;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
