using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using ElbeTor.FensaNor.API;

namespace ElbeTor.FensaNor.UI
{
    /// <summary>
    /// The feedback and crash report window. Its events are handed on to the view model's commands.
    /// </summary>
    public partial class FensaNorWindow
    {
        private readonly FensaNorWindowViewModel _viewModel;

        /// <summary>
        /// The combo box is filled with every FeedbackTypes value before the view model is created
        /// and set as DataContext.
        /// </summary>
        public FensaNorWindow(FeedbackTypes feedbackType = FeedbackTypes.Feedback, string exception = "")
        {
            InitializeComponent();
            BindWindowBigIconSource();
            FeedbackTypeBox.ItemsSource = Enum.GetValues(typeof(FeedbackTypes));
            _viewModel = new FensaNorWindowViewModel(this, feedbackType, exception);
            _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
            DataContext = _viewModel;
            // LoadForm sets the focus flags inside the view model constructor, before the handler
            // above is attached, so those changes never reach it. Loaded applies them once the
            // controls exist.
            Loaded += (sender, args) => ApplyFocus();
        }

        public static readonly DependencyProperty BigIconSourceProperty =
            DependencyProperty.Register("BigIconSource", typeof(BitmapSource), typeof(FensaNorWindow), new PropertyMetadata(default(BitmapSource)));

        public BitmapSource BigIconSource
        {
            get { return (BitmapSource)GetValue(BigIconSourceProperty); }
            set { SetValue(BigIconSourceProperty, value); }
        }

        /// <summary>
        /// A missing or bad FensaNorWindowController.BigIconSource leaves the logo and the icon empty.
        /// </summary>
        private void BindWindowBigIconSource()
        {
            try
            {
                BigIconSource = new BitmapImage(new Uri(FensaNorWindowController.BigIconSource, UriKind.RelativeOrAbsolute));
                Icon = BigIconSource;
            }
            catch
            {
            }
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An ordinal prefix match covers all four focus flags with one check.
            if (e.PropertyName.StartsWith("ShouldFocus", StringComparison.Ordinal))
            {
                // BeginInvoke queues the focus change on the window's dispatcher instead of
                // running it inside the setter that raised the event.
                Dispatcher.BeginInvoke(new Action(ApplyFocus));
            }
        }

        private void ApplyFocus()
        {
            // More than one flag can be true at once, such as an empty name together with the send
            // button after a restored draft. The first true flag in this order wins.
            if (_viewModel.ShouldFocusUserName)
                UserNameBox.Focus();
            else if (_viewModel.ShouldFocusUserEmail)
                UserEmailBox.Focus();
            else if (_viewModel.ShouldFocusFeedbackText)
                FeedbackTextBox.Focus();
            else if (_viewModel.ShouldFocusSendButton)
                SendButton.Focus();
        }

        private void FensaNorWindow_OnContentRendered(object sender, EventArgs e)
        {
            _viewModel.ContentRenderedCommand.Execute(null);
        }

        private void FensaNorWindow_OnClosing(object sender, CancelEventArgs e)
        {
            _viewModel.SaveFormCommand.Execute(null);
        }

        private void UserNameBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            _viewModel.UserNameLostFocusCommand.Execute(null);
        }

        private void UserEmailBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            _viewModel.UserEmailLostFocusCommand.Execute(null);
        }

        private void FeedbackTextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            _viewModel.FeedbackTextLostFocusCommand.Execute(null);
        }

        /// <summary>
        /// Pasted text goes through the view model, which appends it and caps the text.
        /// </summary>
        private void FeedbackTextBox_OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            var text = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            // Data without Unicode text gives null here, and the normal paste then goes ahead.
            if (text != null)
            {
                // Cancelling stops the box from inserting the text itself, so it is not added
                // twice. The text is appended at the end whatever the caret or selection.
                e.CancelCommand();
                _viewModel.FeedbackTextPastedCommand.Execute(text);
            }
        }
    }
}
