/*
 * Static holder for state shared with the update window, plus an entry point that opens it
 * modally. Each new window reads BigIconSource in its constructor, so a caller must set it before
 * ShowUpdateWindow.
 */
using System.Windows;

namespace ElbeTor.TormeBex.UI
{
    /// <summary> 更新向导窗口 </summary>
    public static class TormeBexWindowController
    {
        static Window _currentWindow;


        internal static Window CurrentWindow
        {
            get { return _currentWindow; }
            set { _currentWindow = value; }
        }

        static string _bigIconSouce;

        /// <summary>
        /// 外部调用者可以通过设置此属性来更改主窗口左上角的logo图标.
        /// </summary>
        public static string BigIconSource
        {
            get { return _bigIconSouce; }
            set { _bigIconSouce = value; }
        }

        /// <summary>
        /// 显示版本更新窗口.
        /// </summary>
        public static void ShowUpdateWindow()
        {
            // The parameterless constructor passes no feed to the view model.
            var updateWindow = new TormeBexWindow();
            // Sets the same resource icon the constructor set, but here a conversion failure is
            // not caught and reaches the caller.
            updateWindow.SetValue(Window.IconProperty, ElbeTor.Utils.WindowHelper.ToBitmapSource(Properties.Resources.ElbeTor_BugReport_and_AutoUpdates_Mini_Logo_24px));
            // Blocks until the window closes.
            updateWindow.ShowDialog();
        }
    }
}
