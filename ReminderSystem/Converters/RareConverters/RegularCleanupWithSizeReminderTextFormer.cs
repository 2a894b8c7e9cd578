/*
 * Builds the text of a regular-cleanup reminder from two bound values: a flag that says whether a
 * size is available, and that size in bytes. Without the flag it returns a fixed translated text.
 * With the flag, the size becomes a readable string and is merged into a translated template
 * through StringFormatEmulator. Any failure while reading or formatting the values gives an empty
 * string, and converting back is not supported.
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
    /// Formats reminder text for RegularCleanupWithSize reminder
    /// </summary>
    public class RegularCleanupWithSizeReminderTextFormer : IMultiValueConverter
    {
        #region Constants

        private const string ReminderContentRegularCleanup = "ReminderContentRegularCleanup";

        private const string ReminderContentRegularCleanupWithSize = "ReminderContentRegularCleanupWithSize";

        #endregion

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // values[0] must be a boxed bool; a null or any other type throws, and the catch
                // returns an empty string.
                if (!(bool)values[0])
                {
                    return
                        TranslationManager.Instance.Translate(ReminderContentRegularCleanup);
                }

                // values[1] must be a boxed long; a boxed int fails this unboxing and also ends in
                // the catch.
                var trashSize = (long)values[1];
                var bytesCount = BytesCountToStringConverter.Instance.Convert(trashSize, targetType, null, culture);
                var translatedReminderText = TranslationManager.Instance.Translate(ReminderContentRegularCleanupWithSize);

                // The template comes first and the size text second in the emulator's input; a
                // null result turns into an empty string through System.Convert.ToString.
                return System.Convert.ToString(StringFormatEmulator.Instance.Convert(new[] { translatedReminderText, bytesCount }, targetType, parameter, culture));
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
