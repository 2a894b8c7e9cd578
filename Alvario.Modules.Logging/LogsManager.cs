/*
 * Collects program log files from five sources, copies each source's files into its own subfolder
 * of a per-instance temporary directory, and can pack the copies into a .zip.
 * GetLogFilesAndSaveToTempFolder asks each ILogManager for its log path and files, bounded by
 * maxSize, passes them to SaveLogFiles, and merges the copies from the sources that succeeded.
 * SaveZipLogs runs that collection, hands the copies to ISaveFileArchive and then deletes the
 * temporary directory. The temp path is fixed at construction, so repeated calls on one instance
 * use the same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;
using Alvario.Modules.Logging.Interfaces;
using Alvario.Modules.Logging.Result;
using Alvario.Modules.Logging.ProgrammLogs;
using System.Linq;
using Alvario.Modules.Logging.Helper;

namespace Alvario.Modules.Logging
{
    /// <summary>
    /// Класс для управления логами
    /// </summary>
    public class LogsManager
    {
        /// <summary>
        /// путь к месту нахождения приложения Alvario
        /// </summary>
        private readonly string applicationPath;

        /// <summary>
        /// логи программы old
        /// </summary>
        private readonly ILogManager oldProgrammLogs;

        /// <summary>
        /// логи программы crash
        /// </summary>
        private readonly ILogManager crashProgrammLogs;

        /// <summary>
        /// логи программы cmpc
        /// </summary>
        private readonly ILogManager cmpcProgrammLogs;

        /// <summary>
        /// логи программы scffm
        /// </summary>
        private readonly ILogManager scffmProgrammLogs;

        /// <summary>
        /// Логи модуля удаления
        /// </summary>
        private readonly ILogManager uninstallModuleProgrammLogs;
        
        /// <summary>
        /// Максимальный размер логов
        /// </summary>
        private readonly int maxSize;
        
        /// <summary>
        /// Путь к временной директории
        /// </summary>
        private readonly string tempFolderPath;
        
        /// <summary>
        /// Интерфейс для работы с архивами
        /// </summary>
        private readonly ISaveFileArchive saveFileArchive;


        /// <summary>
        /// The GUID folder name keeps each instance's temp copies apart; nothing is created on disk
        /// here.
        /// </summary>
        public LogsManager(string applicationPath, int maxSize)
        {
            oldProgrammLogs = new OldLogsManager();
            crashProgrammLogs = new CrashLogsManager();
            cmpcProgrammLogs = new CmpcLogsManager();
            scffmProgrammLogs = new ScffmLogsManager();
            uninstallModuleProgrammLogs = new UmLogsManager();
            saveFileArchive = new SaveFileArchive();
            this.applicationPath = applicationPath;
            this.maxSize = maxSize;
            tempFolderPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Записать логи во временную директорию
        /// </summary>
        public virtual LogsResult GetLogFilesAndSaveToTempFolder()
        {
            var logsResult = new LogsResult(false, new List<FileInfo>());

            // Crash logs are looked up from the application path, old logs from its
            // Constants.LogFolderName subfolder, and the cmpc, scffm and uninstall sources from an
            // empty base path. Each source's copies go to their own named subfolder.
            var programmLogsResultList = new List<LogsResult>
            {
                SaveLogFiles(tempFolderPath, Constants.StrNameProgrammLogsCrash, this.crashProgrammLogs.GetLogFiles(this.crashProgrammLogs.GetLogPath(this.applicationPath), this.maxSize))
            };
            programmLogsResultList.Add(SaveLogFiles(tempFolderPath, Constants.StrNameProgrammLogsOld, this.oldProgrammLogs.GetLogFiles(this.oldProgrammLogs.GetLogPath(Path.Combine(this.applicationPath, Constants.LogFolderName)), this.maxSize)));
            programmLogsResultList.Add(SaveLogFiles(tempFolderPath, Constants.StrNameProgrammLogsCmpc, this.cmpcProgrammLogs.GetLogFiles(this.cmpcProgrammLogs.GetLogPath(""), this.maxSize)));
            programmLogsResultList.Add(SaveLogFiles(tempFolderPath, Constants.StrNameProgrammLogsScffm, this.scffmProgrammLogs.GetLogFiles(this.scffmProgrammLogs.GetLogPath(""), this.maxSize)));
            programmLogsResultList.Add(SaveLogFiles(tempFolderPath, Constants.StrNameProgrammLogsUm, this.uninstallModuleProgrammLogs.GetLogFiles(this.scffmProgrammLogs.GetLogPath(""), this.maxSize)));

            // Only successful sources add files; a source that succeeded but found no files adds
            // nothing, yet still counts toward Result.
            programmLogsResultList.ForEach(delegate (LogsResult result)
            {
                if(result.Result)
                {
                    logsResult.OutLogs = MergeList(logsResult.OutLogs, result.OutLogs);
                }
            });
            
            // True if any one of the five sources succeeded, for example crash logs alone.
            logsResult.Result = programmLogsResultList.Any(item => item.Result);

            return logsResult;
        }

        /// <summary>
        /// Returns the zip's full path, or an empty string if no source succeeded or SaveToZip
        /// reported failure.
        /// </summary>
        public virtual string SaveZipLogs(string name, string pathToSave)
        {
            var path = string.Empty;
            
            var collectedLogs =  this.GetLogFilesAndSaveToTempFolder();
            if(collectedLogs.Result)
            {
                var zipResult =  this.saveFileArchive.SaveToZip(pathToSave, name, collectedLogs.OutLogs);
                if(zipResult.Result)
                {
                    path = zipResult.Path;
                }

                // Runs whether or not the zip was written; errors while deleting the temp folder
                // are ignored.
                try
                {
                    Directory.Delete(this.tempFolderPath, true);
                }
                catch {/*Игнорируем ошибки, т.к. не критично*/}
            }
            
            return path;
        }
        
        /// <summary>
        /// Объединить списки
        /// </summary>
        private List<FileInfo> MergeList(List<FileInfo> firstList, List<FileInfo> secondList)
        {
            // Union drops duplicates by FileInfo's default reference equality, so two FileInfo
            // objects for the same path both stay.
            return firstList.Union(secondList).ToList();
        }
        
        /// <summary>
        /// Сохранение логов
        /// </summary>
        private LogsResult SaveLogFiles(string strPathForSave, string strFolderName, LogsResult inputLogsResult)
        {
            // Result is true with an empty list when the source succeeded but had no files, and
            // true with the copies when at least one copy worked. It is false when the source
            // failed or no copy worked.
            strPathForSave = Path.Combine(strPathForSave, strFolderName);

            var logsResult = new LogsResult(false, new List<FileInfo>());

            if(inputLogsResult.Result)
            {
                // Returns before the subfolder is created, so an empty source leaves no folder
                // behind.
                if(inputLogsResult.OutLogs.Count == 0)
                {
                    logsResult.Result = true;
                    return logsResult;    
                }
            }

            if (inputLogsResult.Result)
            {
                if (!Directory.Exists(strPathForSave))
                {
                    Directory.CreateDirectory(strPathForSave);
                }

                inputLogsResult.OutLogs.ForEach(delegate(FileInfo fileInfo)
                {
                    try
                    {
                        // Files gone since they were listed are skipped without an error.
                        if (fileInfo.Exists)
                        {
                            logsResult.OutLogs.Add(fileInfo.CopyTo(Path.Combine(strPathForSave, fileInfo.Name)));
                        }
                    }
                    catch
                    {
                        // A copy that throws is tried once more; if that also throws, the file is
                        // left out silently.
                        try
                        {
                            if (fileInfo.Exists)
                            {
                                logsResult.OutLogs.Add(fileInfo.CopyTo(Path.Combine(strPathForSave, fileInfo.Name)));
                            }
                        }
                        catch { }
                    }
                        
                });
                
                if (logsResult.OutLogs.Count > 0)
                {
                    logsResult.Result = true;
                }
            }

            return logsResult;
        }
    }
}
