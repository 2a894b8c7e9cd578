/*
 * Code-behind for a WPF window that shows feed data through a view model. The static constructor
 * loads the localization texts once, before any instance exists. Each constructor initialises the
 * XAML, then sets the large icon from the controller's static path and the window icon from an
 * embedded resource. Last, it attaches a view model built from this window and the feed, if one is
 * given. A size-change handler keeps the window placed on screen.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElbeTor.TormeBex.RSS;

namespace ElbeTor.TormeBex.UI
{
    /// <summary> 版本更新窗口 </summary>
    public partial class TormeBexWindow
    {
        static TormeBexWindow()
        {
            // The texts are loaded before the first window binds them.
            Localization.Texts.LoadLocalization();
        }

        public TormeBexWindow()
        {
            this.InitializeComponent();
            BindWindowBigIconSource();
            BindWindowIcon();
            // The parameterless path hands the view model the type's default value in place of a
            // feed.
            DataContext = new TormeBexWindowViewModel(this, default(XMLRss));
        }

        public TormeBexWindow(XMLRss xmlRss)
        {
            this.InitializeComponent();
            BindWindowBigIconSource();
            BindWindowIcon();
            DataContext = new TormeBexWindowViewModel(this, xmlRss);
        }

        /// <summary>
        /// Defaults to null until BindWindowBigIconSource assigns an image.
        /// </summary>
        public static readonly DependencyProperty BigIconSourceProperty =
            DependencyProperty.Register("BigIconSource",
                typeof(BitmapSource), typeof(TormeBexWindow), new PropertyMetadata(default(ImageSource)));

        public BitmapSource BigIconSource
        {
            get { return (BitmapSource)GetValue(BigIconSourceProperty); }
            set { SetValue(BigIconSourceProperty, value); }
        }

        /// <summary> 设置窗口的 BigIconSource 属性（图标） </summary>
        private void BindWindowBigIconSource()
        {
            // Any failure, such as a null or malformed path in
            // TormeBexWindowController.BigIconSource, is swallowed and leaves the property null.
            try
            {
                BigIconSource = new BitmapImage(new Uri(TormeBexWindowController.BigIconSource, UriKind.RelativeOrAbsolute));
            }
            catch
            {

            }
        }

        /// <summary> 设置窗口的 Icon 属性 </summary>
        void BindWindowIcon()
        {
            // A failed conversion leaves the window icon unset.
            try
            {

                Icon = ElbeTor.Utils.WindowHelper.ToBitmapSource(Properties.Resources.ElbeTor_BugReport_and_AutoUpdates_Mini_Logo_24px);
            }
            catch { }
        }

		private void TormeBexWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Runs on every resize: centred horizontally, and placed at a quarter of the spare
			// height. For example, a work area 1000 high and a window 600 high give Top = 100.
			var screenArea = SystemParameters.WorkArea;
			Top = (screenArea.Height - e.NewSize.Height) / 4;
			Left = (screenArea.Width - e.NewSize.Width) / 2;
		}
    }
}
