/*
 * Holds the program-wide palette of named colors as one observable list, created on first access.
 * It moves the palette to and from a UTF-8 text file with one name|r:g:b line per color. Lookups,
 * removal and the string indexer scan in order and act on the first entry whose name matches
 * exactly. Every Add or removal raises CollectionChanged, which App uses to rewrite the file.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Common.Core.Logging;
using FolderColorPicker;

namespace ColorConversion
{
    /// <summary>
    /// The palette of named colors, stored as lines of "name|r:g:b".
    /// </summary>
    public sealed class ColorCollection : ObservableCollection<ColorData>
    {
        /// <summary>
        /// Created lazily by Collection and shared by every caller.
        /// </summary>
        private static ColorCollection collection;

        public static ColorCollection Collection
        {
            get
            {
                if (collection == null)
                    collection = new ColorCollection();
                return collection;
            }
        }

        /// <summary>
        /// Rewrites the whole file, since FileMode.Create truncates it. A null or empty path, or
        /// one without a directory part, is ignored. Folder or file errors are logged and the save
        /// is dropped. Alpha is not written, so a reloaded color is always opaque.
        /// </summary>
        public void SaveToFile(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;

            var directory = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(directory))
                return;

            if (!Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("Cannot create settings folder:\n{0}", ex.Message));
                    return;
                }
            }

            FileStream stream;
            try
            {
                stream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Cannot open settings file:\n{0}", ex.Message));
                return;
            }

            using (var writer = new StreamWriter(stream, Encoding.UTF8))
            {
                foreach (var color in this)
                    writer.WriteLine(string.Format("{0}|{1}", color.Name, ColorToString(color.AssignedColor)));
            }

            stream.Close();
        }

        private static string ColorToString(System.Drawing.Color color)
        {
            return string.Format("{0}:{1}:{2}", color.R, color.G, color.B);
        }

        /// <summary>
        /// Appends to the current contents rather than replacing them. Lines that don't split on
        /// '|' into exactly two parts are skipped, so Carrot|230:127:34 loads but a name containing
        /// '|' does not. A missing file or a bad component such as 256 makes it return false and
        /// keeps the entries already added.
        /// </summary>
        public bool LoadFromFile(string path)
        {
            try
            {
                var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var parts = line.Split('|');
                        if (parts.Length == 2)
                            Add(new ColorData { Name = parts[0], AssignedColor = ColorFromString(parts[1]) });
                    }
                }

                stream.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Convert.ToByte throws on non-numbers or values outside 0 to 255, and FromArgb with three
        /// components gives alpha 255.
        /// </summary>
        private System.Drawing.Color ColorFromString(string value)
        {
            var parts = value.Split(':');
            if (parts.Length != 3)
                throw new ArgumentException("ColorFromString accepts strings like 'r:g:b'");

            var red = Convert.ToByte(parts[0]);
            var green = Convert.ToByte(parts[1]);
            var blue = Convert.ToByte(parts[2]);
            return System.Drawing.Color.FromArgb(red, green, blue);
        }

        /// <summary>
        /// Removes only the first match, and the removal raises CollectionChanged like any other
        /// change.
        /// </summary>
        public bool RemoveByName(string name)
        {
            for (var index = 0; index < Count; index++)
            {
                if (this[index].Name == name)
                {
                    RemoveAt(index);
                    return true;
                }
            }

            return false;
        }

        public bool ContainsName(string name)
        {
            for (var index = 0; index < Count; index++)
            {
                if (this[index].Name == name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when no entry has that name; App checks ContainsName before using it.
        /// </summary>
        public ColorData this[string colorName]
        {
            get
            {
                for (var index = 0; index < Count; index++)
                {
                    if (this[index].Name == colorName)
                        return this[index];
                }

                return null;
            }
        }
    }
}
