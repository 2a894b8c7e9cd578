/*
 * Builds the list of programs set to start with Windows. It reads command lines from registry
 * value lists, per-user profile hives and startup folder shortcuts, plus registry records of
 * entries that are switched off, and passes each one to AddElement as a startup element. Load
 * serves the interactive case: it clears Elements on the UI dispatcher, reads registry entries,
 * then folders, then calls LoadFromXml(true). LoadForService clears Elements on the calling thread
 * and reads only local machine keys, matching user profiles, the common startup folder and
 * LoadFromXml(false). Every registry path and value name is taken from StringTable by index, and
 * both loaders reuse the same indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Win32;
using Common;
using Embedded;
using Alvario.Modules.Autorun.StartupElements;

namespace Alvario.Modules.Autorun.StartupManager
{
    /// <summary>
    /// Keeps no state of its own: every item found goes into the inherited Elements through
    /// AddElement, and the profile scan walks the inherited KeyList.
    /// </summary>
    public class Win7StartupManager : StartupManager
    {
        
        #region INIT
        public Win7StartupManager()
            : base()
        {

        }
        #endregion

        #region UI
        /// <summary>
        /// Fills Elements for display in a fixed order: live and switched-off registry entries
        /// first, then startup folder entries, then the XML-backed items. Because every step only
        /// appends, reordering the calls changes the list order the base class sees.
        /// </summary>
        public override void Load()
        {
            if (Application.Current != null)
            {
                // The clear runs on the UI dispatcher and is waited for (at once when Load runs on
                // the UI thread), so it cannot remove elements this load adds. It has Send
                // priority so it runs ahead of other queued work. Any exception it throws is
                // swallowed, so the list may stay as it was. With no Application, nothing is
                // cleared.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() => 
                {
                    try { Elements.ClearCollection(); }
                    catch { }
                }));
            }
            // Exceptions from opening the switched-off record keys are not caught on this path, so
            // they leave Load and skip the folder and XML steps.
            LoadRegistryAutoRun();            
            LoadStartupFolderAutorun();
            LoadFromXml(true);
        }
        #endregion

        /// <summary>
        /// Reads only local machine keys, other users' hives and the common startup folder, not the
        /// current user's keys or the switched-off records. All of it sits inside one try, so an
        /// exception from any OpenSubKey call stops every later step without a trace. For example,
        /// a SecurityException on the fifth key leaves the folder and XML items unloaded.
        /// </summary>
        public override void LoadForService()
        {
            try
            {
                // Unlike Load, the clear runs directly on the calling thread without the
                // dispatcher, which suits a process with no WPF Application.
                Elements.ClearCollection();

                // Each key is opened with full control before the call, so a permission failure
                // throws here, outside the per-key handler in LoadRegistryEnabledAutorun.
                LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(341), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(944), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));

                LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(20), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(135), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));

                LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1071), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1174), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(242), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1285), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));

                //Other users
                GetProfileList(StringTable.ReadString(2424));
                // On 64-bit systems, eight more local machine paths are read and a second profile
                // root is scanned, giving sixteen machine keys instead of eight.
                if (HelpfulClass.IsWinX64)
                {
                    LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1380), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1532), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1672), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1804), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1931), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(2067), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(2190), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(2309), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));

                    GetProfileList(StringTable.ReadString(2537));
                }

                //Startup
                LoadStartupFolderEnableAutorun(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup));

                //Items from xml
                LoadFromXml(false);
            }
            catch { }
        }


        #region LOAD UTIL's
        /// <summary>
        /// Opens the profile list under local machine as read-only and keeps only subkey names that
        /// match a regular expression from the string table. For each kept name, it opens every
        /// KeyList path beneath that name under HKEY_USERS and loads the values it finds. For
        /// example, with two matching profiles and three KeyList entries, six keys are tried, and
        /// any that are missing or unloaded are skipped because OpenSubKey returns null.
        /// </summary>
        private void GetProfileList(string profileKey)
        {
            RegistryKey runKey;
            RegistryKey profKey = Registry.LocalMachine.OpenSubKey(profileKey, RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.ExecuteKey);

            // A missing profile root means there are no other users to scan, which is not an
            // error.
            if (profKey == null) { return; }

            string[] profKeys = profKey.GetSubKeyNames();

            List<string> userlist = new List<string>();

            string matchpattern = StringTable.ReadString(2675);

            foreach (string prof in profKeys)
            {
                // The pattern is applied with a search rather than a full-string match, so a name
                // only has to contain a match to be kept.
                System.Text.RegularExpressions.Match reMatch = new System.Text.RegularExpressions.Regex(matchpattern).Match(prof);

                if (reMatch.Success)
                {
                    userlist.Add(prof);
                }
            }

            foreach (string user in userlist)
            {
                foreach (string keyPath in KeyList)
                {
                    // The hive-relative path is the profile name, the separator from string index
                    // 432, then the KeyList path.
                    string runKeyPath = user + StringTable.ReadString(432) + keyPath;

                    runKey = Registry.Users.OpenSubKey(runKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl);

                    if (runKey != null)
                    {
                        LoadRegistryEnabledAutorun(runKey);
                    }
                }
            }

        }   

        /// <summary>
        /// Turns one switched-off registry record into an element. The record's values give the
        /// command, the hive, the key path and the entry name. Two hive spellings are rewritten to
        /// other strings by a case-insensitive match, and any other value is kept as stored. Then
        /// the hive and path are joined with the same separator used for profile paths. A missing
        /// hive value throws on Equals and a bad command fails GetPathAndArgs; either way the
        /// record is dropped without an element.
        /// </summary>
        private void GetRegistryAutorunItem(RegistryKey registryKey)
        {

            try
            {
                if (registryKey == null || registryKey.ValueCount == 0)
                {
                    return;
                }

                string cmdstring = (string)registryKey.GetValue(StringTable.ReadString(2724));
                string hive = (string)registryKey.GetValue(StringTable.ReadString(2739));
                string registryKeyPath = (string)registryKey.GetValue(StringTable.ReadString(2748));
                string registryKeyName = (string)registryKey.GetValue(StringTable.ReadString(2755));

                if (hive.Equals(StringTable.ReadString(2764), StringComparison.OrdinalIgnoreCase))
                {
                    hive = StringTable.ReadString(499);
                }
                else if (hive.Equals(StringTable.ReadString(2773), StringComparison.OrdinalIgnoreCase))
                {
                    hive = StringTable.ReadString(2782);
                }
                string location = hive + StringTable.ReadString(432) + registryKeyPath;

                if (!String.IsNullOrEmpty(cmdstring))
                {
                    string filePath = string.Empty;
                    string args = string.Empty;

                    if (!HelpfulClass.GetPathAndArgs(cmdstring, out filePath, out args))
                    {
                        return;
                    }

                    // The final argument is false here, while LoadRegistryEnabledAutorun passes
                    // true, so this flag is what sets switched-off records apart from live values.
                    var item = new Win7RegistryStartupElement(filePath, args, registryKeyName, location, false);

                    AddElement(item);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Turns one record of a switched-off startup folder shortcut into an element. It reads the
        /// command, the name and the folder location from the record's values and splits the
        /// command into target and arguments. A null name throws on EndsWith and is swallowed, so
        /// that record adds nothing.
        /// </summary>
        private void GetStartupFolderAutorunItem(RegistryKey registryKey)
        {

            try
            {
                if (registryKey == null || registryKey.ValueCount == 0)
                {
                    return;
                }

                string parameter = (string)registryKey.GetValue(StringTable.ReadString(2724));
                string regkey = (string)registryKey.GetValue(StringTable.ReadString(2755));
                string startupLocation = (string)registryKey.GetValue(StringTable.ReadString(2817));


                if (!String.IsNullOrEmpty(parameter))
                {
                    string filePath = string.Empty;
                    string args = string.Empty;

                    if (!HelpfulClass.GetPathAndArgs(parameter, out filePath, out args))
                    {
                        return;
                    }

                    // Strips the suffix from string index 536 from the stored name. The folder
                    // scan uses the same string to choose which files count as shortcuts.
                    if (regkey.EndsWith(StringTable.ReadString(536)))
                    {
                        regkey = regkey.Remove(regkey.IndexOf(StringTable.ReadString(536), StringComparison.OrdinalIgnoreCase));
                    }

                    var item = new Win7UserFolderStartupElement(filePath, args, regkey, startupLocation, false);

                    AddElement(item);
                }
            }
            catch
            {

            }
        }

        #endregion LOAD UTIL's

        #region PARSE METHODS

        /// <summary>
        /// Reads live values first, then the switched-off records, so in the list each group
        /// precedes the other in that order.
        /// </summary>
        private void LoadRegistryAutoRun()
        {
            LoadRegistryEnabledAutorun();

            LoadRegistryDisabledAutorun();
        }

        /// <summary>
        /// The same record path is read from both local machine and current user and opened
        /// writable. A permission failure here is not caught by this method or by Load.
        /// </summary>
        private void LoadRegistryDisabledAutorun()
        {
            LoadRegistryDisabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(2834), true));
            LoadRegistryDisabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(2834), true));
        }

        /// <summary>
        /// Each record subkey is opened writable and disposed by the using block right after its
        /// element is built, and the parent key is disposed once every subkey has been visited.
        /// </summary>
        private void LoadRegistryDisabledAutorun(RegistryKey registryKey)
        {
            if (registryKey == null)
            {
                return;
            }

            string[] registrySubKeyList = registryKey.GetSubKeyNames();
            foreach (var subKey in registrySubKeyList)
            {
                using (RegistryKey rKey = registryKey.OpenSubKey(subKey, true))
                {
                    GetRegistryAutorunItem(rKey);
                }
            }
            registryKey.Dispose();
        }

        /// <summary>
        /// Opens eight paths under local machine and eight under current user, adding eight more in
        /// each hive on 64-bit systems, for thirty-two keys in all. Only SecurityException is
        /// caught, and it ends the whole sequence: the keys after the failing one are not read, but
        /// Load carries on. Any other exception type leaves the method.
        /// </summary>
        private void LoadRegistryEnabledAutorun()
        {
            try
            {
                LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(341), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(944), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(20), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(135), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1071), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1174), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(242), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1285), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));

                LoadRegistryEnabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(944), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(20), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(135), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(1071), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(1174), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(242), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                LoadRegistryEnabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(1285), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));

                LoadRegistryEnabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(341), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));

                // 32bit on 64bit
                if (HelpfulClass.IsWinX64)
                {
                    LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1380), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1532), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1672), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1804), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1931), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(2067), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(2190), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(2309), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));

                    LoadRegistryEnabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(1380), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(1532), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(1672), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(1804), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(1931), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(2067), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(2190), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                    LoadRegistryEnabledAutorun(Registry.CurrentUser.OpenSubKey(StringTable.ReadString(2309), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl));
                }
            }
            catch (System.Security.SecurityException)
            {
            }
        }

        /// <summary>
        /// Treats every value in the key as one command line and adds an element named after the
        /// value. The element's location is the key's full Name, which includes the hive root.
        /// Empty values and commands that GetPathAndArgs cannot split are skipped one by one. An
        /// exception, such as a value that vanishes between GetValueNames and GetValue and so makes
        /// ToString throw, ends this key only, and elements already added stay.
        /// </summary>
        private void LoadRegistryEnabledAutorun(RegistryKey registryKey)
        {
            try
            {
                if (registryKey == null || registryKey.ValueCount == 0)
                {
                    return;
                }
                string[] registryValueNames = registryKey.GetValueNames();

                foreach (var valueName in registryValueNames)
                {
                    // ToString lets non-string values such as expandable or numeric data be read
                    // as command text.
                    string commandString = registryKey.GetValue(valueName).ToString();

                    if (string.IsNullOrEmpty(commandString))
                    {
                        continue;
                    }

                    string filePath = string.Empty;
                    string args = string.Empty;

                    if (!HelpfulClass.GetPathAndArgs(commandString, out filePath, out args))
                    {
                        continue;
                    }

                    var item = new Win7RegistryStartupElement(filePath, args, valueName, registryKey.Name, true);

                    AddElement(item);
                }

            }
            catch { }

        }

        /// <summary>
        /// Reads shortcuts that are present in the folders first, then the records of switched-off
        /// ones.
        /// </summary>
        private void LoadStartupFolderAutorun()
        {
            LoadStartupFolderEnableAutorun();
            LoadStartupFolderDisableAutorun();
        }

        private void LoadStartupFolderDisableAutorun()
        {
            // The parent key is opened read-only, but each record beneath it is opened writable in
            // the overload.
            LoadStartupFolderDisableAutorun(Registry.LocalMachine.OpenSubKey(StringTable.ReadString(2937)));
        }

        /// <summary>
        /// Follows the same walk as the switched-off registry reader: each subkey is opened
        /// writable, handed on and disposed, and the parent is disposed at the end. Unlike the
        /// per-record builders, nothing here catches an exception from GetSubKeyNames or
        /// OpenSubKey.
        /// </summary>
        private void LoadStartupFolderDisableAutorun(RegistryKey registryKey)
        {

            if (registryKey == null)
            {
                return;
            }

            string[] registrySubKeyList = registryKey.GetSubKeyNames();
            foreach (var subKey in registrySubKeyList)
            {
                using (RegistryKey rKey = registryKey.OpenSubKey(subKey, true))
                {
                    GetStartupFolderAutorunItem(rKey);
                }
            }
            registryKey.Dispose();
        }

        /// <summary>
        /// Scans the current user's startup folder and then the all-users one; a path that cannot
        /// be resolved is skipped by the overload.
        /// </summary>
        private void LoadStartupFolderEnableAutorun()
        {
            LoadStartupFolderEnableAutorun(Environment.GetFolderPath(Environment.SpecialFolder.Startup));
            LoadStartupFolderEnableAutorun(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup));
        }

        /// <summary>
        /// Lists only the top-level files of the folder and turns each shortcut into an element.
        /// The element is named by the file name with its extension, located at the folder path,
        /// and flagged true. A file that ReadShortcut cannot resolve is skipped. Any exception ends
        /// the scan of this folder, and items found before it stay in the list.
        /// </summary>
        private void LoadStartupFolderEnableAutorun(string folderPath)
        {
            // The null check comes before the try, while the empty and missing-folder checks
            // inside it cover the remaining cases.
            if (folderPath == null)
            {
                return;
            }

            try
            {
                if (String.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
                {
                    return;
                }

                string[] files = Directory.GetFiles(folderPath);

                foreach (string file in files)
                {
                    string filePath = string.Empty;
                    string args = string.Empty;

                    string registryName = Path.GetFileName(file);

                    // The != comparison is ordinal and case-sensitive, so an extension that
                    // differs only in letter case is not treated as a shortcut.
                    if (Path.GetExtension(file) != StringTable.ReadString(536))
                    {
                        continue;
                    }

                    if (!HelpfulClass.ReadShortcut(file, out filePath, out args))
                    {
                        continue;
                    }

                    var item = new Win7UserFolderStartupElement(filePath, args, registryName, folderPath, true);

                    AddElement(item);
                }
            }
            catch
            {
            }
        }
        #endregion PARSE METHODS
    }
}
