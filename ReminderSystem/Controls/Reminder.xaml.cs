namespace ReminderSystem.Controls
{
    using System.Windows;
    using Monitors.ViewModel;

    /// <summary>
    /// The recycle bin and USB reminder pop-up. Loading it registers its view model with the
    /// service; closing it releases the service.
    /// </summary>
    public partial class Reminder : Window
    {
        public Reminder(MonitorViewModel viewModel)
        {
            this.InitializeComponent();

            this.DataContext = viewModel;
            this.Loaded += viewModel.MonitorViewOnLoaded;
            this.Closed += (sender, e) => viewModel.MonitorViewOnClosed(sender, new RoutedEventArgs());
        }
    }
}
