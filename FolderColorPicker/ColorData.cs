using ColorConversion;

namespace FolderColorPicker
{
    /// <summary>
    /// One named colour of the palette.
    /// </summary>
    public class ColorData : NotifyPropertyChangedBase
    {
        private string name;

        private System.Drawing.Color assignedColor;

        /// <summary>
        /// Both setters raise the change even when the new value equals the old one.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Holds a System.Drawing colour; a converter turns it into a WPF brush for display.
        /// </summary>
        public System.Drawing.Color AssignedColor
        {
            get { return assignedColor; }
            set
            {
                assignedColor = value;
                OnPropertyChanged("AssignedColor");
            }
        }
    }
}
