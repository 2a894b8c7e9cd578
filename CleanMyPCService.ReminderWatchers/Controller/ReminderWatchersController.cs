using System.Collections.Generic;

namespace CleanMyPCService.ReminderWatchers.Controller
{
	/// <summary>
	/// Creates the service's four reminder watchers, sharing one resolver, and starts and stops
	/// them together.
	/// </summary>
	public class ReminderWatchersController
	{
		readonly List<IWatcher> watchers;

		public ReminderWatchersController()
		{
			var resolver = new RemindersSynchronizationResolver();
			watchers = new List<IWatcher>
			{
				new RecycledFilesWatcher(),
				new RegistryErrorsWatcher(resolver),
				new UninstallerAppsWatcher(resolver),
				new RegularDiscountWatcher()
			};
		}

		public void Start()
		{
			watchers.ForEach(watcher => watcher.Start());
		}

		public void Stop()
		{
			watchers.ForEach(watcher => watcher.Stop());
		}
	}
}
