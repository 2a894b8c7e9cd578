// Stand-in for the service's start of the reminder program in the user's session and its check
// for a full-screen program on the user's desktop (CmpProcessCreation); the service is not in the
// repository.
using System;

namespace CleanMyPCService.Helpers
{
	public static class CmpProcessCreation
	{
		/// <summary>
		/// Raised with the command line of each start of the reminder program.
		/// </summary>
		public static event Action<string> ReminderSystemStarted;

		/// <summary>
		/// Set by the host while a full-screen program is active on the user's desktop.
		/// </summary>
		public static bool FullScreenProgramActive { get; set; }

		public static bool StartReminderSystem(string arguments)
		{
			ReminderSystemStarted?.Invoke(arguments);
			return true;
		}

		public static bool CheckFullScreenDetector()
		{
			return FullScreenProgramActive;
		}
	}
}
