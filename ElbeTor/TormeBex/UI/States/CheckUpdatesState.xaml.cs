/*
 * Code-behind for the check-for-updates view; its constructor only builds the XAML-defined content
 * through InitializeComponent.
 */
namespace ElbeTor.TormeBex.UI.States
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CheckUpdatesState.xaml
    /// </summary>
    public partial class CheckUpdatesState : UserControl
    {
        public CheckUpdatesState()
        {
            InitializeComponent();
        }
    }
}
