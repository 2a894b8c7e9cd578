namespace Alvario.Infrastructure.TerminationProcesses.Enums
{
    /// <summary>
    /// States of the close-processes alert, read through ITerminationAlertViewModel.AlertState.
    /// </summary>
    public enum TerminationAlertState
    {
        Start,
        ProcessesWillBeClosed,
        ProcessesForSkip,
        ProcessesHaveBeenClosed,
    }
}
