/*
 * Code-behind for the release notes view; its constructor only builds the XAML-defined content by
 * calling InitializeComponent.
 */
namespace ElbeTor.TormeBex.UI.States
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ReleaseNotesState.xaml
    /// </summary>
    public partial class ReleaseNotesState : UserControl
    {
        public ReleaseNotesState()
        {
            this.InitializeComponent();
        }
    }
}
