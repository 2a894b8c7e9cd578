using Alvario.Infrastructure;
using Alvario.Infrastructure.TerminationProcesses;

namespace Alvario.Common.TerminationProcesses.ViewModel;

/// <summary>
/// One bundle in the close-processes alert; the message shows when the bundle could not be closed.
/// </summary>
public class ProcessesBundleViewModel : ViewModelBase
{
    private bool isShowInformationMessage;

    public ProcessesBundleViewModel(IProcessesBundleKeeper processesBundleKeeper)
    {
        ProcessesBundleKeeper = processesBundleKeeper;
    }

    public IProcessesBundleKeeper ProcessesBundleKeeper { get; }

    public bool IsShowInformationMessage
    {
        get
        {
            return isShowInformationMessage;
        }

        set
        {
            isShowInformationMessage = value;
            RaisePropertyChanged(nameof(IsShowInformationMessage));
        }
    }
}
