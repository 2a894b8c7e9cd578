using System.Windows;
using ColorConversion;
using Common.Activation;

namespace FolderColorPicker
{
    /// <summary>
    /// With a colour on the command line it colours the folders and closes; without one it shows
    /// the palette and the colour picker, and applying a palette colour colours the folders and
    /// closes. Once the trial or the licence has ended it colours nothing and closes.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // App.OnStartup has set AppInfo; the framework starts here, on the UI thread: settings, start
            // tracking, the licence check and the update check.
            var host = ApplicationHost.Current;

            // After the trial or the licence has ended nothing is coloured; the expired notice stays open.
            if (LicenseStateReader.HasEnded(host.ActivationVm.State))
            {
                Loaded += (sender, e) => Close();
                return;
            }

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
