using System;
using System.Drawing;
using System.IO;
using ColorConversion;
using Xunit;

namespace Tests.ColorConversion
{
    public class FolderColorizerTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own folder, created in the constructor and deleted in Dispose.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "colorize" + Guid.NewGuid().ToString("N"));

        public FolderColorizerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Ini
        {
            get { return Path.Combine(folder, "desktop.ini"); }
        }

        [Fact]
        public void ColorsAFolderAndRestoresIt()
        {
            FolderColorizer.Colorize(folder, Color.FromArgb(26, 188, 156));

            // The icon is named after the colour as six hex digits: 26, 188, 156 gives 1ABC9C.
            Assert.Equal(new[] { "[.ShellClassInfo]", "IconResource=FolderColor_1ABC9C.ico,0" }, File.ReadAllLines(Ini));
            var icon = File.ReadAllBytes(Path.Combine(folder, "FolderColor_1ABC9C.ico"));
            // An ICO header: reserved 0, type 1 for an icon, one image.
            Assert.Equal(new byte[] { 0, 0, 1, 0, 1, 0 }, new ArraySegment<byte>(icon, 0, 6));
            // The image data starts after the 6-byte header and one 16-byte directory entry, at
            // offset 22.
            using (var image = new Bitmap(new MemoryStream(icon, 22, icon.Length - 22)))
            {
                Assert.Equal(256, image.Width);
                Assert.Equal(Color.FromArgb(26, 188, 156).ToArgb(), image.GetPixel(128, 128).ToArgb());
            }

            // With Transparent the colour is removed, and with no settings of the folder's own,
            // desktop.ini goes too.
            FolderColorizer.Colorize(folder, Color.Transparent);
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public void KeepsTheFoldersOwnSettingsAndReplacesAnEarlierColor()
        {
            var own = new[] { "[.ShellClassInfo]", "IconResource=C:\\icons\\own.ico,0", "[ViewState]", "Mode=4" };
            File.WriteAllLines(Ini, own);

            FolderColorizer.Colorize(folder, Color.Red);
            FolderColorizer.Colorize(folder, Color.Blue);
            // The colour's line goes before the folder's own IconResource, and only the latest
            // colour's icon remains beside desktop.ini.
            Assert.Equal(new[] { "[.ShellClassInfo]", "IconResource=FolderColor_0000FF.ico,0", "IconResource=C:\\icons\\own.ico,0", "[ViewState]", "Mode=4" }, File.ReadAllLines(Ini));
            Assert.Equal(2, Directory.GetFiles(folder).Length);

            FolderColorizer.Colorize(folder, Color.Transparent);
            // Removing the colour restores desktop.ini exactly, leaving it as the only file.
            Assert.Equal(own, File.ReadAllLines(Ini));
            Assert.Single(Directory.GetFiles(folder));
        }
    }
}
