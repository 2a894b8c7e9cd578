using System.Windows.Input;
using Alvario.Infrastructure.TerminationProcesses.Enums;

namespace Alvario.Infrastructure.TerminationProcesses.ViewModel
{
    /// <summary>
    /// The close-processes alert as its host sees it: the host sets CloseCommand and removes each
    /// bundle that has closed.
    /// </summary>
    public interface ITerminationAlertViewModel
    {
        TerminationAlertState AlertState { get; }

        ICommand CloseCommand { get; set; }

        void Remove(IProcessesBundleKeeper processesBundleKeeper);
    }
}
