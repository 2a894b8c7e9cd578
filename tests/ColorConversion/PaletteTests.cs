using System;
using System.Drawing;
using System.IO;
using ColorConversion;
using FolderColorPicker;
using Microsoft.Win32;
using Xunit;

namespace Tests.ColorConversion
{
    public class PaletteTests
    {
        [Fact]
        public void PaletteIsSavedAndLoadedAgain()
        {
            // The palette file sits in a folder that does not exist yet, so saving has to create
            // it.
            var path = Path.Combine(Path.GetTempPath(), "palette" + Guid.NewGuid().ToString("N"), "colors.txt");
            var palette = new ColorCollection();
            palette.Add(new ColorData { Name = "Sun Flower", AssignedColor = Color.FromArgb(241, 196, 14) });
            palette.Add(new ColorData { Name = "Wisteria", AssignedColor = Color.FromArgb(142, 68, 174) });
            palette.SaveToFile(path);

            var loaded = new ColorCollection();
            Assert.True(loaded.LoadFromFile(path));
            Assert.Equal(2, loaded.Count);
            Assert.Equal(Color.FromArgb(142, 68, 174).ToArgb(), loaded["Wisteria"].AssignedColor.ToArgb());

            // One bad line, with a channel above 255, makes the whole load fail.
            File.AppendAllText(path, "Bad|300:0:0\n");
            Assert.False(new ColorCollection().LoadFromFile(path));
            Directory.Delete(Path.GetDirectoryName(path), true);
        }

        [Fact]
        public void ExplorerMenuFollowsThePalette()
        {
            // The shared palette is copied aside and restored in finally, so other tests see it
            // unchanged.
            var palette = ColorCollection.Collection;
            var saved = new ColorData[palette.Count];
            palette.CopyTo(saved, 0);
            try
            {
                palette.Clear();
                palette.Add(new ColorData { Name = "Sun Flower", AssignedColor = Color.FromArgb(241, 196, 14) });
                palette.Add(new ColorData { Name = "Carrot", AssignedColor = Color.FromArgb(230, 127, 34) });
                // Integration is checked twice, so the menu must shrink after a colour is removed.
                ExplorerIntegration.CheckIntegration();
                palette.RemoveByName("Carrot");
                ExplorerIntegration.CheckIntegration();

                using (var commands = Registry.CurrentUser.OpenSubKey(ExplorerIntegration.MenuKeyPath + "\\shell"))
                {
                    var names = commands.GetSubKeyNames();
                    Array.Sort(names);
                    // With Carrot removed, Sun Flower is 000, followed by a /c:_ command and one
                    // without a colour, numbered in three digits.
                    Assert.Equal(new[] { "000", "001", "002" }, names);
                    var executable = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FolderColorPicker.exe");
                    Assert.Equal("Sun Flower", commands.OpenSubKey("000").GetValue("MUIVerb"));
                    // Quotes keep the executable path, the colour name and the folder path whole
                    // when they contain spaces.
                    Assert.Equal("\"" + executable + "\" /c:\"Sun Flower\" \"%1\"", commands.OpenSubKey("000\\command").GetValue(""));
                    Assert.Equal("\"" + executable + "\" /c:_ \"%1\"", commands.OpenSubKey("001\\command").GetValue(""));
                    Assert.Equal("\"" + executable + "\" \"%1\"", commands.OpenSubKey("002\\command").GetValue(""));
                }
            }
            finally
            {
                // With false, a menu key that is already gone does not throw.
                Registry.CurrentUser.DeleteSubKeyTree(ExplorerIntegration.MenuKeyPath, false);
                palette.Clear();
                foreach (var colorData in saved)
                    palette.Add(colorData);
            }
        }
    }
}
