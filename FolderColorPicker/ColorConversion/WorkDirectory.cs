/*
 * Static helpers for the shared data folder. The static constructor fixes the path once and tries
 * to create the folder. The Get and TryEnsure methods check the folder again on each call and
 * create it only when asked. On file system errors they return null or false instead of throwing.
 * GetWorkFilePath only joins a name to the path and creates nothing.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Cryptography;
using System.IO;
using Common.Core.Utils;

namespace ColorConversion
{
    /// <summary>
    /// Shared data folder under CommonApplicationData\CompanyName\ApplicationName, for example
    /// C:\ProgramData\Dratedex\Folder Colorizer 2.
    /// </summary>
    public sealed class WorkDirectory
    {
        private static readonly string _workDirectoryPath;

        static WorkDirectory()
        {
            _workDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.Combine(AppConstants.CompanyName, AppConstants.ApplicationName));

            if (Directory.Exists(WorkDirectoryPath))
            {
                return;
            }

            // Errors are swallowed here so the type still initializes; an exception escaping a
            // static constructor would make every later use of WorkDirectory throw
            // TypeInitializationException.
            try
            {
                Directory.CreateDirectory(WorkDirectoryPath);
            }
            catch (Exception)
            {
            }
        }

        public static string WorkDirectoryPath
        {
            get
            {
                return _workDirectoryPath;
            }
        }

        public static DirectoryInfo GetWorkDirectory(bool create = true)
        {
            return GetDirectory(WorkDirectoryPath, create);
        }

        /// <summary>
        /// Example: "Logs" resolves to WorkDirectoryPath\Logs; a rooted name replaces the base
        /// path, as Path.Combine does.
        /// </summary>
        public static DirectoryInfo GetWorkSubDirectory(string name, bool create = true)
        {
            return GetDirectory(GetWorkFilePath(name), create);
        }

        private static DirectoryInfo GetDirectory(string path, bool create)
        {
            try
            {
                var directory = new DirectoryInfo(path);
                if (directory.Exists)
                {
                    return directory;
                }

                if (create)
                {
                    directory.Create();
                    return directory;
                }

                return null;
            }
            catch
            {
                // Any exception, such as an invalid path or denied access, gives null, the same
                // result as a missing folder with create set to false.
                return null;
            }
        }

        /// <summary>
        /// Returns true when the folder exists or was just created, and false when it is missing
        /// with create off or when creation throws.
        /// </summary>
        public static bool TryEnsureWorkDirectory(bool create = true)
        {
            try
            {
                if (Directory.Exists(WorkDirectoryPath))
                {
                    return true;
                }

                if (create)
                {
                    Directory.CreateDirectory(WorkDirectoryPath);
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        public static string GetWorkFilePath(string name)
        {
            return Path.Combine(WorkDirectoryPath, name);
        }
    }
}
