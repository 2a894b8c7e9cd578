using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ElbeTor.FensaNor.UI
{
    /// <summary>
    /// A message box whose buttons carry the caller's texts. The first button stands for Yes (or
    /// OK), the second for No and the third for Cancel; Result tells which one was pressed.
    /// </summary>
    public partial class DMMessageBox : Window
    {
        private readonly MessageBoxButton _button;

        public DMMessageBox(string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            // The named elements used below are null until InitializeComponent has run.
            InitializeComponent();
            _button = button;
            Title = caption;
            MessageText.Text = text;

            // OK and OKCancel show "OK" on the first button; YesNo and YesNoCancel show "Yes".
            var hasYes = button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel;
            YesButtonText = hasYes ? "Yes" : "OK";
            NoButtonText = "No";
            CancelButtonText = "Cancel";
            // The No button appears only together with Yes.
            NoButton.Visibility = hasYes ? Visibility.Visible : Visibility.Collapsed;
            var hasCancel = button == MessageBoxButton.OKCancel || button == MessageBoxButton.YesNoCancel;
            CancelButton.Visibility = hasCancel ? Visibility.Visible : Visibility.Collapsed;
            // Closing the box without a button counts as Cancel where there is one, else as OK.
            Result = hasCancel ? MessageBoxResult.Cancel : button == MessageBoxButton.OK ? MessageBoxResult.OK : MessageBoxResult.None;

            var icon = GetIcon(image);
            if (icon != null)
            {
                // This converts the system icon into a WPF image source for the Image element.
                MessageImage.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            else
            {
                MessageImage.Visibility = Visibility.Collapsed;
            }
        }

        public string YesButtonText
        {
            // A non-string Content set elsewhere makes this cast throw InvalidCastException.
            get { return (string)YesButton.Content; }
            set { YesButton.Content = value; }
        }

        public string NoButtonText
        {
            get { return (string)NoButton.Content; }
            set { NoButton.Content = value; }
        }

        public string CancelButtonText
        {
            get { return (string)CancelButton.Content; }
            set { CancelButton.Content = value; }
        }

        public MessageBoxResult Result { get; private set; }

        /// <summary>
        /// Asterisk, Exclamation, Hand and Stop share values with the cases below, so they map too.
        /// None gives null, and the image is then hidden.
        /// </summary>
        private static Icon GetIcon(MessageBoxImage image)
        {
            switch (image)
            {
                case MessageBoxImage.Error:
                    return SystemIcons.Error;
                case MessageBoxImage.Question:
                    return SystemIcons.Question;
                case MessageBoxImage.Warning:
                    return SystemIcons.Warning;
                case MessageBoxImage.Information:
                    return SystemIcons.Information;
                default:
                    return null;
            }
        }

        private void YesButton_OnClick(object sender, RoutedEventArgs e)
        {
            // OK and OKCancel give OK; YesNo and YesNoCancel give Yes.
            Close(_button == MessageBoxButton.OK || _button == MessageBoxButton.OKCancel ? MessageBoxResult.OK : MessageBoxResult.Yes);
        }

        private void NoButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close(MessageBoxResult.No);
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close(MessageBoxResult.Cancel);
        }

        /// <summary>
        /// Result is set before closing, so it is ready when ShowDialog returns. For YesNo, a close
        /// without a button leaves the preset None.
        /// </summary>
        private void Close(MessageBoxResult result)
        {
            Result = result;
            Close();
        }
    }
}
