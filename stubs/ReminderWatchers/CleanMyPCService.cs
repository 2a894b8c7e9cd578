// Stand-in for the background Windows service that hosts the reminder watchers
// (CleanMyPCService.CleanMyPCService and its service log); the service is not in the repository.
using System.Diagnostics;

namespace CleanMyPCService
{
	public class CleanMyPCService
	{
		public static void Log(string message)
		{
			Trace.WriteLine(message);
		}
	}
}
