/*
 * Models one autorun entry that lives either as a string value under a Run or RunOnce registry key
 * in HKLM or HKCU (sections 0–7) or as a shortcut in one of the two startup folders (sections 8
 * and 9). Setting Section builds the full key path or folder path in sectionString. Setting
 * SectionString parses such a path back into a Section, and this is how XML loading restores the
 * section, because Section itself is not serialized. CreateNewElement checks that the target
 * location is usable, Create writes the entry, and Edit validates new values before raising
 * Removed and overwriting the old ones.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;

using Common.Interop;
using Alvario.Data.Utilities;
using System.Xml.Serialization;
using System.Drawing;
using System.Security.AccessControl;
using Common;
using Microsoft.Win32;

namespace Alvario.Modules.Autorun
{
    public class StartupElement : Common.IStartupElement, INotifyPropertyChanged
    {
        #region fields
        private string filePath;
        private bool isEnabled;
        private StartupSection section;
        private string sectionString;
        #endregion
        #region events
        public event EventHandler IsEnabledChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler Removed;
        #endregion

        #region methods
        /// <summary>
        /// Builds and validates an element without writing anything. It returns null for a negative
        /// or unsupported section, an empty value or path, a registry key that cannot be opened
        /// with full control, or a shortcut target file that does not exist.
        /// </summary>
        public static StartupElement CreateNewElement(StartupSection section, string filePath, string value, string arguments, bool isEnabled)
        {
            if (((int)section < 0) || string.IsNullOrEmpty(value) || string.IsNullOrEmpty(filePath))
            { return null; }
            // Section is assigned first in the initializer so that sectionString, and with it
            // GetBaseKey and GetSubKey, are ready before the checks below run.
            StartupElement element = new StartupElement()
            {
                Section = section,
                FilePath = filePath,
                Value = value,
                Arguments = arguments,
                IsEnabled = isEnabled
            };
            if ((int)section < 8)
            {
                RegistryKey headKey = element.GetBaseKey();
                string subKey = element.GetSubKey();
                // The key is opened only to prove it can be opened for full control, then closed
                // at once.
                RegistryKey key = headKey.OpenSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
                if (key == null)
                { return null; }
                key.Close();
            }
            else if ((int)section < 10)
            {
                // Shortcut entries are named by Value, so the .lnk extension is added when
                // missing, e.g. "Tool" becomes "Tool.lnk".
                if (!element.Value.EndsWith(".lnk")) element.Value += ".lnk";
                if (!HelpfulClassBase.FileExists(filePath)) return null;
            }
            else
            {
                return null;
            }
            return element;
        }
        /// <summary>
        /// Writes the entry for the current section. It returns silently on invalid fields or on a
        /// registry key that cannot be opened, and sections 10 and above are ignored.
        /// </summary>
        public void Create()
        {
            if (((int)Section < 0) || string.IsNullOrEmpty(Value) || string.IsNullOrEmpty(FilePath))
            { return; }
            if ((int)Section < 8)
            {
                RegistryKey headKey = GetBaseKey();
                string subKey = GetSubKey();
                // The path is always quoted so that paths containing spaces survive; the arguments
                // follow as they are, for example "C:\A B\x.exe" -min -tray.
                string valueString = string.IsNullOrEmpty(Arguments) ? string.Format("\"{0}\"", FilePath) : string.Format("\"{0}\" {1}", FilePath, Arguments);
                RegistryKey key = headKey.OpenSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
                if (key == null)
                { return; }
                // The value name is Value and its data is the quoted command line built above, so
                // an existing value with the same name is overwritten.
                key.SetValue(Value, valueString, RegistryValueKind.String);
                key.Close();
            }
            else if ((int)Section < 10)
            {
                if (!Value.EndsWith(".lnk"))
                    Value = Value + ".lnk";
                // The shortcut is created as SectionString\Value, pointing at FilePath with the
                // given arguments.
                HelpfulClass.CreateShortcut(Path.Combine(SectionString, Value), FilePath, Arguments);
            }
        }
        /// <summary>
        /// CreateNewElement serves only as a validator here: its result is discarded and the new
        /// values are copied onto this instance. Removed is raised before the properties change, so
        /// subscribers still see the old section and value.
        /// </summary>
        public bool Edit(StartupSection section, string filePath, string value, string arguments)
        {
            StartupElement newElement = StartupElement.CreateNewElement(section, filePath, value, arguments, true);
            if (newElement == null)
                return false;
            Remove();
            Section = section;
            FilePath = filePath;
            Value = value;
            Arguments = arguments;
            return true;
        }
        /// <summary>
        /// Returns this element's key opened for full control, or null for folder sections or a
        /// missing key; the caller owns the returned key and must close it.
        /// </summary>
        public RegistryKey GetKey()
        {
            RegistryKey headKey = GetBaseKey();
            string subKey = GetSubKey();
            if (headKey == null || subKey == null) return null;
            RegistryKey key = headKey.OpenSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            return key;
        }
        /// <summary>
        /// Deletes nothing by itself; it only raises Removed, so any removal happens in the
        /// attached handlers.
        /// </summary>
        public void Remove()
        {
            if(Removed != null)
            {
                Removed(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Starts FilePath with Arguments through Process.Start; nothing happens when the path is
        /// empty.
        /// </summary>
        public void Run()
        {
            if (!string.IsNullOrEmpty(FilePath))
            {
                Process.Start(this.FilePath, this.Arguments);
            }
        }
        /// <summary>
        /// Sections 0–3 map to HKEY_LOCAL_MACHINE, 4–7 to HKEY_CURRENT_USER, and anything else to
        /// null.
        /// </summary>
        private RegistryKey GetBaseKey()
        {
            if ((int)Section < 4)
            {
                return Registry.LocalMachine;
            }
            else if ((int)Section < 8)
            {
                return Registry.CurrentUser;
            }
            else
            {
                return null;
            }
        }
        private string GetSubKey()
        {
            if (IsRegistryElement)
            {
                // Strips the hive name up to the first backslash, e.g.
                // "HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run" gives
                // "Software\Microsoft\Windows\CurrentVersion\Run".
                return SectionString.Substring(SectionString.IndexOf(@"\") + 1);
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region properties
        [XmlAttribute("arguments")]
        public string Arguments { get; set; }

        [XmlAttribute("path")]
        public string FilePath
        {
            get { return this.filePath ?? (this.filePath = string.Empty); }
            set
            {
                // Everything from the first '/' on is treated as arguments and cut off, e.g.
                // "C:\Tools\app.exe /silent" becomes "C:\Tools\app.exe". The file's version
                // resource then supplies Manufacturer, and the path is made absolute.
                try
                {
                    int index = value.IndexOf('/');
                    if (index != -1) value = value.Substring(0, index).TrimEnd();
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(value);
                    Manufacturer = fvi.CompanyName;
                    filePath = new FileInfo(value).FullName;
                }
                catch
                {
                    // When the file has no readable version info or the value is null,
                    // Manufacturer is cleared and the value is kept as it stands at that point,
                    // already cut at '/' if that step ran. A null is stored as null, and the
                    // getter turns it into an empty string.
                    Manufacturer = string.Empty;
                    filePath = value;
                }
            }
        }

        [XmlIgnore]
        public Icon Icon {get;set;}

        [XmlIgnore]
        public bool IsEnabled
        {
            get { return isEnabled; }
            // Both events fire on every assignment, even when the value does not change.
            set
            {
                isEnabled = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsEnabled"));
                if (this.IsEnabledChanged != null)
                    this.IsEnabledChanged(this, EventArgs.Empty);
            }
        }

        [XmlIgnore]
        public bool IsNotRegistryElement
        {
            get
            {
                int sectionNumber = (int)this.Section;
                return sectionNumber < 0 || sectionNumber > 7;
            }
        }

        [XmlIgnore]
        public bool IsRegistryElement 
        { 
            get 
            {
                int sectionNumber = (int)this.Section;
                //if 'sectionNumber' greater than or equal to '0' and less than or equal to '7'
                return sectionNumber >= 0 && sectionNumber <= 7;
            } 
        }

        /// <summary>
        /// Set only by the FilePath setter, from the file's version info.
        /// </summary>
        [XmlIgnore]
        public string Manufacturer {get;private set;}

        [XmlIgnore]
        public StartupSection Section
        {
            get { return section; }
            // Recomputes sectionString. Registry sections get "<hive name>\<subkey>", e.g. a
            // section in 4–7 mapped to Run gives
            // "HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run". Each subkey is
            // shared by one HKLM and one HKCU section.
            set
            {
                section = value;
                if (IsRegistryElement)
                {                    
                    string subKey = null;
                    if (value == StartupSection.HKLM_All_User || value == StartupSection.HKCU_Current_User)
                    {
                        subKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
                    }
                    else if (value == StartupSection.HKLM_All_User_On_Retail || value == StartupSection.HKCU_Current_User_On_Retail)
                    {
                        subKey = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";
                    }
                    else if (value == StartupSection.HKLM_Windows_NT || value == StartupSection.HKCU_Current_User_By_Policy)
                    {
                        subKey = @"Software\Microsoft\Windows NT\CurrentVersion\Run";
                    }
                    else if (value == StartupSection.HKLM_Windows_NT_On_Retail || value == StartupSection.HKCU_Current_User_By_Policy_On_Retail)
                    {
                        subKey = @"Software\Microsoft\Windows NT\CurrentVersion\RunOnce";
                    }
                    // GetBaseKey reads the section stored above, so the field must be assigned
                    // first.
                    RegistryKey headKey = GetBaseKey();
                    sectionString = headKey.Name + @"\" + subKey;
                }
                else if (IsNotRegistryElement)
                {
                    // The two folder sections resolve to the common and per-user Startup folders;
                    // any other section outside 0–7 leaves sectionString unchanged.
                    if (value == StartupSection.HKAU_All_User_Startup_Folder)
                    {
                        sectionString = HelpfulClass.GetSpecialFolderPath(Environment.SpecialFolder.CommonStartup);
                    }
                    if (value == StartupSection.HKU_Current_User_Startup_Folder)
                    {
                        sectionString = HelpfulClass.GetSpecialFolderPath(Environment.SpecialFolder.Startup);
                    }
                }
            }
        }

        [XmlAttribute("SectionString")]
        public string SectionString
        {
            get { return sectionString; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // An empty string marks the element as Unknow.
                    this.Section = StartupSection.Unknow;
                    return;
                }
                // Matching is done in upper case, and the upper-cased input is what gets stored at
                // the end.
                value = value.ToUpper();
                string runKey = @"\Software\Microsoft\Windows\CurrentVersion\Run".ToUpper();
                string runOnceKey = @"\Software\Microsoft\Windows\CurrentVersion\RunOnce".ToUpper();
                string ntRunKey = @"\Software\Microsoft\Windows NT\CurrentVersion\Run".ToUpper();
                string ntRunOnceKey = @"\Software\Microsoft\Windows NT\CurrentVersion\RunOnce".ToUpper();
                string policiesRunKey = @"\Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\Run".ToUpper();
                byte sectionNumber = 0;

                // In each hive the Run key (runKey) is the first section: 4 under HKCU, 0 under HKLM.
                if (value.Contains("HKEY_CURRENT_USER"))
                {
                    sectionNumber += 4;

                    // Example: "HKEY_CURRENT_USER\Software\Microsoft\Windows
                    // NT\CurrentVersion\RunOnce" gives 4 + 3 = 7.
                    if (value.EndsWith(runOnceKey)) sectionNumber++;
                    else if (value.EndsWith(ntRunKey)) sectionNumber += 2;
                    else if (value.EndsWith(ntRunOnceKey)) sectionNumber += 3;
                }
                else if (value.Contains("HKEY_LOCAL_MACHINE"))
                {
                    if (value.EndsWith(runOnceKey)) sectionNumber++;
                    else if (value.EndsWith(ntRunKey)) sectionNumber += 2;
                    else if (value.EndsWith(ntRunOnceKey)) sectionNumber += 3;
                }
                else
                {
                    // A path in neither hive must equal one of the startup folder paths, ignoring
                    // case. Otherwise the section becomes Unknow and the method returns without
                    // storing the value.
                    if (value == Common.HelpfulClass.GetSpecialFolderPath(Environment.SpecialFolder.CommonStartup).ToUpper()) { sectionNumber = 8; }
                    else if (value == Common.HelpfulClass.GetSpecialFolderPath(Environment.SpecialFolder.Startup).ToUpper()) { sectionNumber = 9; }
                    else { Section = StartupSection.Unknow; return; }
                } 

                // Setting Section rebuilds sectionString, which is then replaced by the
                // upper-cased input.
                Section = (StartupSection)sectionNumber;
                sectionString = value;
            }
        }

        [XmlAttribute("value")]
        public string Value {get;set;}
        #endregion
    }
}
