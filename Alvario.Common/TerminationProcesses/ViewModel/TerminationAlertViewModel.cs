/*
 * Backs an alert that lists running process bundles, one view model per keeper, with skip-all and
 * force-quit-all commands. Both commands work on a snapshot of the collection taken under a lock.
 * Remove drops a keeper's entries and, once none remain, sets the closed state and runs
 * CloseCommand. Two flags block overlapping runs and are pushed into the commands' CanExecute.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvario.Common.Helper;
using Alvario.Infrastructure;
using Alvario.Infrastructure.TerminationProcesses;
using Alvario.Infrastructure.TerminationProcesses.Enums;
using Alvario.Infrastructure.TerminationProcesses.ViewModel;

namespace Alvario.Common.TerminationProcesses.ViewModel;

public class TerminationAlertViewModel : ViewModelBase, ITerminationAlertViewModel
{
    /// <summary>
    /// Guards BundleViewModels so that Remove cannot change it while a command is copying it.
    /// </summary>
    private readonly object guardCollection = new object();

    private TerminationAlertState alertState;

    private ObservableCollection<ProcessesBundleViewModel> bundleViewModels;

    private bool isTryForceQuitAll;

    private bool isTrySkipAll;

    public TerminationAlertViewModel(IEnumerable<IProcessesBundleKeeper> keepersIsRunning)
    {
        BundleViewModels = new ObservableCollection<ProcessesBundleViewModel>(keepersIsRunning.Select(bundleKeeper => new ProcessesBundleViewModel(bundleKeeper)));

        SkipAllCommand = new AsyncDelegateCommand(SkipAllAction, CanSkipAll);
        ForceQuitAllCommand = new AsyncDelegateCommand(ForceQuitAllAction, CanForceQuitAll);

        AlertState = TerminationAlertState.Start;
    }

    public TerminationAlertState AlertState
    {
        get
        {
            return alertState;
        }

        set
        {
            alertState = value;
            RaisePropertyChanged(nameof(AlertState));
        }
    }

    public ObservableCollection<ProcessesBundleViewModel> BundleViewModels
    {
        get
        {
            return bundleViewModels;
        }

        set
        {
            bundleViewModels = value;
            RaisePropertyChanged(nameof(BundleViewModels));
        }
    }

    /// <summary>
    /// Not assigned in this class; if it is left null, emptying the list only changes the state.
    /// </summary>
    public ICommand CloseCommand { get; set; }

    public ICommand ForceQuitAllCommand { get; set; }

    public ICommand SkipAllCommand { get; set; }

    public void Remove(IProcessesBundleKeeper processesBundleKeeper)
    {
        lock (guardCollection)
        {
            // Matches by reference and removes every view model that wraps this keeper; a keeper
            // not in the list changes nothing, but the empty check below still runs.
            var collection = BundleViewModels.Where(item => item.ProcessesBundleKeeper == processesBundleKeeper).ToList();

            foreach (var item in collection)
            {
                BundleViewModels.Remove(item);
            }

            if (BundleViewModels.Count == 0)
            {
                AlertState = TerminationAlertState.ProcessesHaveBeenClosed;

                CloseCommand?.Execute(null);
            }
        }
    }

    /// <summary>
    /// Skip stays available during a force quit, and starting it makes the force-quit loop pass
    /// over the bundles not yet handled.
    /// </summary>
    private bool CanForceQuitAll(object parameter)
    {
        return !isTryForceQuitAll && !isTrySkipAll;
    }

    private bool CanSkipAll(object parameter)
    {
        return !isTrySkipAll;
    }

    private async Task ForceQuitAllAction(object parameter)
    {
        isTryForceQuitAll = true;

        try
        {
            RefreshCommandsStatus();

            List<ProcessesBundleViewModel> collection;

            lock (guardCollection)
            {
                // Copies under the lock so Remove can change the collection while the loop awaits.
                collection = BundleViewModels.ToList();
            }

            var isNeedUpdateAlertState = true;

            foreach (var item in collection)
            {
                if (isTrySkipAll)
                {
                    continue;
                }

                var forceQuitResult = await item.ProcessesBundleKeeper.ForceQuit();

                if (forceQuitResult == false)
                {
                    item.IsShowInformationMessage = true;

                    // A single failure keeps the alert out of ProcessesWillBeClosed; e.g. with
                    // three bundles where the second fails, the state is left unchanged and only
                    // that bundle shows its message.
                    isNeedUpdateAlertState = false;
                }
            }

            if (isNeedUpdateAlertState)
            {
                AlertState = TerminationAlertState.ProcessesWillBeClosed;
            }
        }
        finally
        {
            // Runs even if ForceQuit throws, so the command becomes available again.
            isTryForceQuitAll = false;

            RefreshCommandsStatus();
        }
    }

    private void RefreshCommandsStatus()
    {
        (SkipAllCommand as AsyncDelegateCommand)?.RaiseCanExecuteChanged();
        (ForceQuitAllCommand as AsyncDelegateCommand)?.RaiseCanExecuteChanged();
    }

    private async Task SkipAllAction(object parameter)
    {
        isTrySkipAll = true;

        try
        {
            RefreshCommandsStatus();

            AlertState = TerminationAlertState.ProcessesForSkip;

            List<ProcessesBundleViewModel> collection;

            lock (guardCollection)
            {
                collection = BundleViewModels.ToList();
            }

            foreach (var item in collection)
            {
                // Bundles are skipped one at a time, and each is awaited before the next starts.
                await item.ProcessesBundleKeeper.Skip();
            }
        }
        finally
        {
            isTrySkipAll = false;

            RefreshCommandsStatus();
        }
    }
}
