using System.Windows;
using ColorConversion;

namespace FolderColorPicker
{
    /// <summary>
    /// With a colour on the command line it colours the folders and closes; without one it shows
    /// the palette and the colour picker, and applying a palette colour colours the folders and
    /// closes.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            if (App.HasColor)
            {
                FolderColorizer.ColorizeFolders(App.FolderPaths, App.Color);
                Loaded += (sender, e) => Close();
                return;
            }

            colorsPanel.OriginalFolderIconBitmap = FolderColorizer.LoadFolderIcon();
            colorsPanel.AssociatedColorsCollection = ColorCollection.Collection;
            colorsPanel.ColorizingInvoked += color =>
            {
                FolderColorizer.ColorizeFolders(App.FolderPaths, color);
                Close();
            };
        }

        /// <summary>
        /// Clearing the name also makes the Add button check the new palette.
        /// </summary>
        private void AddButton_OnClick(object sender, RoutedEventArgs e)
        {
            ColorCollection.Collection.Add(new ColorData { Name = nameBox.Text, AssignedColor = colorPicker.SelectedColor });
            nameBox.Clear();
        }
    }
}
