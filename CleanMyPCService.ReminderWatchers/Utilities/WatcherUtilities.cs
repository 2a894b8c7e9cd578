/*
 * Says whether a reminder may be shown now: the answer is false when a process with a fixed name
 * is running or when CmpProcessCreation's full-screen check reports true.
 */
using Alvario.Common.Helper;
using CleanMyPCService.Helpers;

namespace CleanMyPCService.ReminderWatchers.Utilities
{
	public class WatcherUtilities
	{
		public static bool GetIsCanRaiseReminder()
		{
			bool couldNotRaiseTheReminder =
				ProcessHelper.IsProcessRunning("9C3C6033E2AF7E0496541C09F9BD9EE2") ||
				CmpProcessCreation.CheckFullScreenDetector();

			return !couldNotRaiseTheReminder;
		}
	}
}
