/*
 * Fills a translated reminder template with a count of programs and their total size; the
 * template's key comes in as the converter parameter. values[0] must be a boxed int and values[1]
 * a boxed long. The size goes through BytesCountToStringConverter before StringFormatEmulator
 * merges everything. Any exception, including one from a null parameter, returns an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ReminderSystem.Converters.RareConverters
{
    using CleanMyPC.Converters;

    using Common.Converters;
    using Alvario.Infrastructure;
    using Alvario.Modules.Language.Managers;

    /// <summary>
    /// Formats reminder text through TranslationManager and StringFormatEmulator 
    /// </summary>
    public class UninstallerFirstUseTextFormatter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var appCount = (int)values[0];
                var programsSize = (long)values[1];
                var reminderTranslationKey = parameter.ToString();

                var translatedReminderText = TranslationManager.Instance.Translate(reminderTranslationKey);
                var bytesCount = BytesCountToStringConverter.Instance.Convert(programsSize, targetType, null, culture);

                // The emulator receives the values in this order: template, count, size text, then
                // the key itself.
                return StringFormatEmulator.Instance.Convert(new[] { translatedReminderText, appCount, bytesCount, reminderTranslationKey }, targetType, parameter, culture);
            }
            catch
            {
                return string.Empty;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
