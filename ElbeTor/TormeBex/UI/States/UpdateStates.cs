/*
 * Three states of the update screen, numbered 0 to 2 in order.
 */
namespace ElbeTor.TormeBex.UI.States
{
    enum UpdateStates
    {
        CheckUpdatesState,
        LatestVersionState,
        ReleaseNotesState
    }
}
