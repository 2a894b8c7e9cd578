using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Alvario.Modules.Logging.Interfaces;
using Alvario.Modules.Logging.Result;

namespace Alvario.Modules.Logging.Helper
{
    public class SaveFileArchive : ISaveFileArchive
    {
        public SaveFileArchive()
        {
        }

        /// <summary>
        /// Writes a .zip archive; any existing file with the same name is replaced.
        /// </summary>
        public ZipWithLogsResult SaveToZip(string strPathToSave, string strFileName, List<FileInfo> logList)
        {
            var zipWithLogsResult = new ZipWithLogsResult(false, string.Empty);

            if (!Directory.Exists(strPathToSave))
            {
                Directory.CreateDirectory(strPathToSave);
            }

            zipWithLogsResult.Path = Path.Combine(strPathToSave, strFileName + ".zip");
            using (var zipStream = new ZipOutputStream(File.Create(zipWithLogsResult.Path)))
            {
                logList.ForEach(delegate(FileInfo fileInfo)
                {
                    try
                    {
                        //Если есть, то считаем, сжимаем, пишем заголовок.
                        if (fileInfo.DirectoryName != null && fileInfo.Length > 0)
                        {
                            // The entry name keeps one parent folder level. For
                            // "C:\Temp\x\Crash\a.log" the offset is the length of "C:\Temp\x\" and
                            // the entry becomes "Crash/a.log".
                            var folderOffset = fileInfo.DirectoryName.Length + (fileInfo.DirectoryName.EndsWith("\\") ? 0 : 1);
                            if (fileInfo.Directory != null && fileInfo.Directory.Parent != null)
                            {
                                var parentPath = fileInfo.Directory.Parent.FullName;
                                folderOffset = parentPath.Length + (parentPath.EndsWith("\\") ? 0 : 1);
                            }
                            CompressFile(fileInfo.FullName, zipStream, folderOffset);
                        }
                    }
                    catch{}
                });
 
                zipStream.Finish();
                zipStream.Close();
                // Success is reported even when no file was added and the archive is empty.
                zipWithLogsResult.Result = true;
            }

            return zipWithLogsResult;
        }

        /// <summary>
        /// Сжимает файл в архив
        /// </summary>
        /// <param name="filename">Путь к файлу</param>
        /// <param name="zipStream">Поток к файлу write</param>
        /// <param name="folderOffset">Отступ</param>
        private void CompressFile(string filename, ZipOutputStream zipStream, int folderOffset)
        {
            var fileInfo = new FileInfo(filename);

            // CleanName turns backslashes into forward slashes and strips a drive or leading
            // separator, as the zip format expects.
            var entry = new ZipEntry(ZipEntry.CleanName(filename.Substring(folderOffset)));

            entry.DateTime = fileInfo.LastWriteTime;
            entry.Size = fileInfo.Length;

            var buffer = new byte[4096];
            // The file is opened before its entry is begun, so a locked or unreadable file is left
            // out whole instead of leaving an open entry that fails every later one.
            using (var fileStream = File.OpenRead(filename))
            {
                zipStream.PutNextEntry(entry);
                StreamUtils.Copy(fileStream, zipStream, buffer);
            }

            zipStream.CloseEntry();
        }
    }
}
