/*
 * Code-behind for a control whose only logic is loading its XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElbeTor.AllaRo.UI.Common.Controls
{
    /// <summary>
    /// TimeTrialProgressBar.xaml 的交互逻辑
    /// </summary>
    public partial class TimeTrialProgressBar : UserControl
    {
        public TimeTrialProgressBar()
        {
            InitializeComponent();
        }
    }
}
