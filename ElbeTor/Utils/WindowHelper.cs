using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace ElbeTor.Utils
{
    internal static class WindowHelper
    {
        /// <summary>
        /// Turns a WinForms image into a WPF image source (through PNG).
        /// </summary>
        public static BitmapSource ToBitmapSource(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }
    }
}
