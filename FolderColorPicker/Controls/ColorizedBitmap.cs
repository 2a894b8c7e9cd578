using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media.Imaging;
using ColorConversion;
using Image = System.Windows.Controls.Image;

namespace FolderColorPicker.Controls
{
    /// <summary>
    /// Shows a bitmap tinted with BlendColor, as a folder coloured with it looks.
    /// </summary>
    public sealed class ColorizedBitmap : Image
    {
        /// <summary>
        /// Both properties share OnImageChanged, so changing either one rebuilds the image from the
        /// current values of both.
        /// </summary>
        public static readonly DependencyProperty BlendColorProperty =
            DependencyProperty.Register(nameof(BlendColor), typeof(System.Drawing.Color), typeof(ColorizedBitmap),
                new FrameworkPropertyMetadata(System.Drawing.Color.Transparent, OnImageChanged));

        public static readonly DependencyProperty OriginalBitmapProperty =
            DependencyProperty.Register(nameof(OriginalBitmap), typeof(Bitmap), typeof(ColorizedBitmap),
                new FrameworkPropertyMetadata(null, OnImageChanged));

        public System.Drawing.Color BlendColor
        {
            get { return (System.Drawing.Color)GetValue(BlendColorProperty); }
            set { SetValue(BlendColorProperty, value); }
        }

        public Bitmap OriginalBitmap
        {
            get { return (Bitmap)GetValue(OriginalBitmapProperty); }
            set { SetValue(OriginalBitmapProperty, value); }
        }

        private static void OnImageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (ColorizedBitmap)sender;
            if (control.OriginalBitmap == null)
            {
                control.Source = null;
                return;
            }

            // The tinted copy is disposed at the end of the block. BitmapSource.Create copies the
            // locked pixels, so Source keeps no reference to it.
            using (var tinted = FolderColorizer.Tint(control.OriginalBitmap, control.BlendColor))
            {
                // Format32bppArgb is stored in memory as B, G, R, A, which matches Bgra32. The
                // buffer size is stride times height, e.g. 1024 × 256 bytes for a 256-pixel square
                // image.
                var data = tinted.LockBits(new Rectangle(0, 0, tinted.Width, tinted.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                control.Source = BitmapSource.Create(tinted.Width, tinted.Height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, data.Scan0, data.Stride * data.Height, data.Stride);
                tinted.UnlockBits(data);
            }
        }
    }
}
