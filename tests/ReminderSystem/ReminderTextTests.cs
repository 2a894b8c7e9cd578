using System.Globalization;
using Alvario.Modules.Language.Managers;
using CleanMyPC.Converters;
using Common.Converters;
using Xunit;

namespace Tests.ReminderSystem
{
    // The pop-up view models and the converters of 005 load WPF types, which Mono lacks; these
    // tests run the size text, the templates and the formatting that all of them build their text from.
    public class ReminderTextTests
    {
        [Fact]
        public void SizesAreShownInTheLargestUnitWithOneDecimal()
        {
            var converter = BytesCountToStringConverter.Instance;

            Assert.Equal("1023 B", converter.Convert(1023L, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal("1 KB", converter.Convert(1024L, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal("5.5 MB", converter.Convert(5767168L, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal("5,5 MB", converter.Convert(5767168L, typeof(string), null, new CultureInfo("de-DE")));
        }

        [Fact]
        public void TemplatesAreTranslatedAndFilledInOrder()
        {
            var translations = TranslationManager.Instance;
            foreach (var key in new[] { "ReminderContentRegularCleanup", "ReminderContentRegularCleanupWithSize", "NotAllCleanedIsCleanedMessage", "TrashDescriptionTemplateFoundInScanResults", "TrashDescriptionTemplateFinalyFoundInScanResults", "UsbDescriptionTemplateFoundInScanResults" })
            {
                Assert.NotEqual(key, translations.Translate(key));
            }

            // An unknown key is shown as it is.
            Assert.Equal("Take it later", translations.Translate("Take it later"));

            // The USB result names the drive first and the size second; arguments beyond the
            // template's are ignored.
            var text = StringFormatEmulator.Instance.Convert(
                new object[] { translations.Translate("UsbDescriptionTemplateFinalyFoundInScanResults"), "~E:~", "~1 KB~", "key" },
                typeof(string), null, CultureInfo.InvariantCulture);
            Assert.Equal("~1 KB~ freed on the USB drive ~E:~.", text);
        }
    }
}
