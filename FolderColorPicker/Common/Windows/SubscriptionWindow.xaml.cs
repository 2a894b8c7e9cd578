using System;
using System.Windows;

namespace Common.Windows
{
    /// <summary>
    /// The one licence pop-up window; the view model set as its DataContext gives its texts and buttons.
    /// Once closed, the next Current is a new window with the same DataContext.
    /// </summary>
    public partial class SubscriptionWindow : Window
    {
        private static SubscriptionWindow _current;
        private static object _dataContext;

        public SubscriptionWindow()
        {
            InitializeComponent();
        }

        public static SubscriptionWindow Current
        {
            get { return _current ?? (_current = new SubscriptionWindow { DataContext = _dataContext }); }
        }

        public void Popup()
        {
            Show();
            Activate();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _dataContext = DataContext;
            _current = null;
        }
    }
}
