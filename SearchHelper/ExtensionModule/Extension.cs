using System;
using System.ComponentModel;
using System.IO;

namespace SearchHelper.ExtensionModule
{
    /// <summary>
    /// One browser extension, plug-in or gadget found by a finder.
    /// </summary>
    public class Extension : INotifyPropertyChanged
    {
        private bool _isShowUserName;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        /// <summary>
        /// The extension's folder; its code lies in the version folders below it.
        /// </summary>
        public string Path { get; set; }
        public long Size { get; set; }
        public string IconPath { get; set; }
        public string UserName { get; set; }
        public bool IsShowUserName
        {
            get { return _isShowUserName; }
            set
            {
                _isShowUserName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsShowUserName)));
            }
        }
        /// <summary>
        /// The user's choice for this extension; null until the host shows it.
        /// </summary>
        public ExtensionEntry Entry { get; set; }

        /// <summary>
        /// Deletes the version folders under Path, then Path itself if nothing is left in it.
        /// Files kept beside the versions (such as metadata) stay for the subclass to edit.
        /// </summary>
        public virtual bool Remove()
        {
            try
            {
                foreach (string dir in Directory.GetDirectories(Path))
                    Directory.Delete(dir, true);

                if (Directory.GetFileSystemEntries(Path).Length == 0)
                    Directory.Delete(Path);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The user's mark on an extension.
    /// </summary>
    public class ExtensionEntry
    {
        public bool Delete { get; set; }
    }
}
