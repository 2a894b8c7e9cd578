// Stand-in for the service's watcher of paths moved to the recycle bin (CleanMyPCWacther); the
// service is not in the repository.
using System;

namespace CleanMyPCService.Helpers
{
	public static class CleanMyPCWacther
	{
		public static event Action<string> FileSystemEntryDeleted;

		/// <summary>
		/// Called by the host for each path moved to the recycle bin.
		/// </summary>
		public static void OnFileSystemEntryDeleted(string path)
		{
			FileSystemEntryDeleted?.Invoke(path);
		}
	}
}
