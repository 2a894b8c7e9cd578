namespace ElbeTor.TormeBex.UI.States
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LatestVersionState.xaml
    /// </summary>
    public partial class LatestVersionState : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LatestVersionState"/> class.
        /// </summary>
        public LatestVersionState()
        {
            // InitializeComponent loads the XAML markup, so elements named there exist only after
            // this call.
            this.InitializeComponent();
        }
    }
}
