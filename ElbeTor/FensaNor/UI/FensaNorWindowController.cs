using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ElbeTor.FensaNor.API;

namespace ElbeTor.FensaNor.UI
{
    /// <summary>
    /// Opens the feedback window, as a form or as a crash report.
    /// </summary>
    public static class FensaNorWindowController
    {
        static Window _currentWindow;

        /// <summary>
        /// The window that was hidden to send in the background; null once that send has ended.
        /// </summary>
        internal static Window CurrentWindow
        {
            get { return _currentWindow; }
            set { _currentWindow = value; }
        }

        static string _bigIconSource;

        /// <summary>
        /// The logo at the window's top left and its icon, as an absolute or pack URI.
        /// </summary>
        public static string BigIconSource
        {
            get { return _bigIconSource; }
            set { _bigIconSource = value; }
        }

        /// <summary>
        /// Shows the feedback form and blocks until it closes.
        /// </summary>
        public static void ShowFeedbackWindow()
        {
            ShowWindow(FeedbackTypes.Feedback, string.Empty);
        }

        /// <summary>
        /// Shows the crash report window with the exception's text and blocks until it closes, or,
        /// after the user chose to send in the background, until that send has ended. It may be
        /// called from any thread: with a running application the window opens on its dispatcher,
        /// otherwise on a thread of its own.
        /// </summary>
        public static void ShowCrashReportDialog(Exception exception, FeedbackTypes feedbackType)
        {
            var exceptionText = exception == null ? string.Empty : exception.ToString();

            var application = Application.Current;
            if (application != null)
            {
                application.Dispatcher.Invoke(new Action(() => ShowWindow(feedbackType, exceptionText)));
                return;
            }

            var thread = new Thread(() => ShowWindow(feedbackType, exceptionText));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }

        private static void ShowWindow(FeedbackTypes feedbackType, string exceptionText)
        {
            var window = new FensaNorWindow(feedbackType, exceptionText);
            var frame = new DispatcherFrame();
            window.Closed += (sender, args) => frame.Continue = false;
            window.ShowDialog();

            // Hiding the window to send in the background (CurrentWindow) ends ShowDialog; the
            // dispatcher keeps running until the view model closes the window when the send ends.
            if (frame.Continue)
            {
                Dispatcher.PushFrame(frame);
            }
        }
    }
}
