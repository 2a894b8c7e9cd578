using System.IO;

namespace SearchHelper
{
    public static class Helper
    {
        /// <summary>
        /// The total size in bytes of the files below folder; folders that cannot be read count
        /// as empty.
        /// </summary>
        public static long GetSize(string folder)
        {
            long size = 0;

            try
            {
                foreach (string file in Directory.GetFiles(folder))
                    size += new FileInfo(file).Length;

                foreach (string dir in Directory.GetDirectories(folder))
                    size += GetSize(dir);
            }
            catch { }

            return size;
        }
    }
}
