using Alvario.Common.GZip;
using Xunit;

namespace Tests.AlvarioCommon
{
    public class GZipCodecTests
    {
        [Fact]
        public void CompressedStringsComeBackUnchanged()
        {
            // The text mixes backslashes, spaces and non-ASCII letters, and both round trips must
            // keep every character.
            const string text = "C:\\Program Files\\Some Program\\data – ünïcode";
            Assert.Equal(text, StringCompressor.DecompressString(StringCompressor.CompressString(text)));
            Assert.Equal(text, StringConverterCompresser.DecompressConvertString(StringConverterCompresser.ConvertCompressString(text)));
        }
    }
}
