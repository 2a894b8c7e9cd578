using System.Drawing;
using ColorConversion;
using Xunit;

namespace Tests.ColorConversion
{
    public class HsvColorTests
    {
        [Fact]
        public void ConvertsBetweenHsvAndRgb()
        {
            // Hue is in degrees, saturation and value run from 0 to 100, and zero saturation gives
            // grey for any hue.
            var red = HsvColor.ToColor(0, 100, 100);
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), red.ToArgb());
            var blue = HsvColor.FromColor(Color.FromArgb(0, 0, 255));
            Assert.Equal(240, blue.Hue, 3);
            Assert.Equal(100, blue.Saturation, 3);
            Assert.Equal(100, blue.Value, 3);
            var grey = HsvColor.ToColor(123, 0, 50);
            Assert.Equal(grey.R, grey.G);
            Assert.Equal(grey.G, grey.B);
        }
    }
}
