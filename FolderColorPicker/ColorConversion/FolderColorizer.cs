using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace ColorConversion
{
    /// <summary>
    /// Gives folders a coloured icon: the folder icon tinted with the colour is written as a
    /// hidden .ico file in the folder, desktop.ini points at it, and the folder is marked as a
    /// system folder so the shell reads desktop.ini. A transparent colour restores the folder's
    /// own icon.
    /// </summary>
    public static class FolderColorizer
    {
        public const string DesktopIniName = "desktop.ini";

        public const string IconFilePrefix = "FolderColor_";

        private const string ShellClassInfoSection = "[.ShellClassInfo]";

        private const string IconResourceKey = "IconResource=";

        private const int ShcneUpdateItem = 0x2000;

        private const uint ShcnfPathW = 0x0005;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern void SHChangeNotify(int eventId, uint flags, string item1, IntPtr item2);

        /// <summary>
        /// The folder icon that every colour tints, a 256 px bitmap.
        /// </summary>
        public static Bitmap LoadFolderIcon()
        {
            using (var stream = typeof(FolderColorizer).Assembly.GetManifestResourceStream("folder_256.png"))
                return new Bitmap(stream);
        }

        /// <summary>
        /// Multiplies every pixel by the colour, weighted by its alpha: an opaque colour tints
        /// fully, a transparent one leaves the bitmap as it is. The pixels' own alpha is kept.
        /// </summary>
        public static Bitmap Tint(Bitmap source, Color color)
        {
            var result = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(result))
                graphics.DrawImage(source, 0, 0, source.Width, source.Height);

            var rect = new Rectangle(0, 0, result.Width, result.Height);
            var data = result.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            var pixels = new byte[data.Stride * data.Height];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);

            var weight = color.A / 255d;
            // Byte order in memory is B, G, R, A.
            var factors = new[] { color.B, color.G, color.R };
            for (var i = 0; i < pixels.Length; i += 4)
            {
                for (var channel = 0; channel < 3; channel++)
                    pixels[i + channel] = (byte)(pixels[i + channel] * (1 - weight + weight * factors[channel] / 255d));
            }

            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            result.UnlockBits(data);
            return result;
        }

        public static void ColorizeFolders(IEnumerable<string> folders, Color color)
        {
            foreach (var folder in folders)
                Colorize(folder, color);
        }

        /// <summary>
        /// Gives the folder the colour, replacing an earlier colouring; Transparent only removes
        /// what an earlier colouring wrote. An icon that desktop.ini named before stays below ours
        /// and shows again when the colouring is removed.
        /// </summary>
        public static void Colorize(string folder, Color color)
        {
            var iniPath = Path.Combine(folder, DesktopIniName);
            var lines = new List<string>();
            if (File.Exists(iniPath))
            {
                lines.AddRange(File.ReadAllLines(iniPath));
                File.SetAttributes(iniPath, FileAttributes.Normal);
            }

            for (var i = lines.Count - 1; i >= 0; i--)
            {
                var line = lines[i].Trim();
                if (!line.StartsWith(IconResourceKey + IconFilePrefix, StringComparison.OrdinalIgnoreCase))
                    continue;

                var iconPath = Path.Combine(folder, line.Substring(IconResourceKey.Length).Split(',')[0]);
                if (File.Exists(iconPath))
                {
                    File.SetAttributes(iconPath, FileAttributes.Normal);
                    File.Delete(iconPath);
                }

                lines.RemoveAt(i);
            }

            if (color.A != 0)
            {
                var iconName = string.Format("{0}{1:X2}{2:X2}{3:X2}.ico", IconFilePrefix, color.R, color.G, color.B);
                var iconPath = Path.Combine(folder, iconName);
                using (var folderIcon = LoadFolderIcon())
                using (var tinted = Tint(folderIcon, color))
                    WriteIcon(tinted, iconPath);
                File.SetAttributes(iconPath, FileAttributes.Hidden | FileAttributes.System);

                var section = lines.FindIndex(line => line.Trim().Equals(ShellClassInfoSection, StringComparison.OrdinalIgnoreCase));
                if (section < 0)
                {
                    lines.Insert(0, ShellClassInfoSection);
                    section = 0;
                }

                lines.Insert(section + 1, IconResourceKey + iconName + ",0");
            }

            var directory = new DirectoryInfo(folder);
            if (lines.Exists(line => line.Trim().Length != 0 && !line.Trim().Equals(ShellClassInfoSection, StringComparison.OrdinalIgnoreCase)))
            {
                File.WriteAllLines(iniPath, lines, System.Text.Encoding.Unicode);
                File.SetAttributes(iniPath, FileAttributes.Hidden | FileAttributes.System);
                directory.Attributes |= FileAttributes.System;
            }
            else
            {
                if (File.Exists(iniPath))
                    File.Delete(iniPath);
                directory.Attributes &= ~FileAttributes.System;
            }

            try
            {
                SHChangeNotify(ShcneUpdateItem, ShcnfPathW, directory.FullName, IntPtr.Zero);
            }
            catch (Exception)
            {
                // No Windows shell to tell: it reads desktop.ini when it shows the folder next.
            }
        }

        /// <summary>
        /// Writes a one-image .ico file that holds the bitmap as PNG.
        /// </summary>
        private static void WriteIcon(Bitmap bitmap, string path)
        {
            byte[] png;
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                png = stream.ToArray();
            }

            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write((ushort)0);
                writer.Write((ushort)1);
                writer.Write((ushort)1);
                writer.Write((byte)(bitmap.Width >= 256 ? 0 : bitmap.Width));
                writer.Write((byte)(bitmap.Height >= 256 ? 0 : bitmap.Height));
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write((ushort)1);
                writer.Write((ushort)32);
                writer.Write((uint)png.Length);
                writer.Write((uint)22);
                writer.Write(png);
            }
        }
    }
}
