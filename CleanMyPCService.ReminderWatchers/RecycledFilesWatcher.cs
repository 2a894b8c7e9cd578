/*
 * Batches the paths that CleanMyPCWacther reports as deleted, and once the deletions pause it
 * launches one reminder through CmpProcessCreation. Each deletion event adds to a shared list and
 * pushes a one-shot timer two seconds out, so a burst of deletions ends in a single callback that
 * empties the list under its lock. Start and Stop attach and detach the deletion handler. A flag
 * fed by the TrashMonitorNTService instance holds back count-based reminders while that service
 * reports its automatic cleanup window open. The constructor follows instance swaps, so the flag
 * always comes from the current instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WatchersReminder;
using CleanMyPCService.Helpers;

namespace CleanMyPCService.ReminderWatchers
{
	public class RecycledFilesWatcher:IWatcher
	{
		readonly object otherWindowShowingClosingLockObj = new object();
		bool otherWindowShown = false;
		readonly object listUsageLockObj = new object();
		readonly List<string> recycledFilesAndFolders = new List<string>();
		readonly object stoppingLockObj = new object();
		bool stopped = true;
		readonly Timer notifyTimer = null;

		public RecycledFilesWatcher()
		{
			// Created disarmed (due time and period both infinite), so nothing fires until a deletion
			// arms it.
			notifyTimer = new Timer(NotifyFilesDeleted, null, Timeout.Infinite, Timeout.Infinite);
			WCFServices.TrashMonitor.TrashMonitorNTService.InstanceChanged += TrashMonitorNtServiceInstanceChanged;
			if (WCFServices.TrashMonitor.TrashMonitorNTService.Instance != null)
			{
				WCFServices.TrashMonitor.TrashMonitorNTService.Instance.AutomaticCleanupWindowIsOpenChanged += TrashMonitorNtServiceAutomaticCleanupWindowIsOpenChanged;
			}
		}

		public void Start()
		{
			lock (stoppingLockObj)
			{
				CleanMyPCWacther.FileSystemEntryDeleted += CleanMyPcWactherFileSystemEntryDeleted;
				stopped = false;
			}
		}

		public void Stop()
		{
			lock (stoppingLockObj)
			{
				stopped = true;
				CleanMyPCWacther.FileSystemEntryDeleted -= CleanMyPcWactherFileSystemEntryDeleted;
			}
		}

		void CleanMyPcWactherFileSystemEntryDeleted(string path)
		{
			lock (listUsageLockObj)
			{
				recycledFilesAndFolders.Add(path);
				// Rescheduling on every add acts as a debounce. Deletions at 0s, 0.5s and 1s fire
				// the callback once, at 3s, and the one-second sleep in the callback moves the
				// launch to 4s, carrying three paths.
				notifyTimer.Change(TimeSpan.FromSeconds(2), Timeout.InfiniteTimeSpan);
			}
		}

		void NotifyFilesDeleted(object state)
		{
			System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
			lock (stoppingLockObj)
			{
				// Returning here leaves the list untouched, so paths queued before Stop stay
				// queued and go out with the next batch after Start.
				if (stopped)
				{
					return;
				}
			}

			List<string> copyList = new List<string>();
			// Copy and clear happen in one lock, so deletions that arrive while the reminder is
			// launching start a new batch instead of being counted twice or lost.
			lock (listUsageLockObj)
			{
				copyList.AddRange(recycledFilesAndFolders);
				recycledFilesAndFolders.Clear();
			}

			if (copyList.Count > 0)
			{
                if (copyList.Count == 1)
                {
                    // A lone path with this fixed suffix gets its own reminder with the path
                    // itself as the argument, and this branch ignores the open-window flag.
                    if (copyList[0].EndsWith("E352A979DEAE878B7F8E7ADCCDCA2B74"))
                    {
                        CmpProcessCreation.StartReminderSystem(string.Format("{0} \"{1}\"", "AAA5C93F380EF7BDF5382ACF33654134", copyList[0]));
                        return;
                    }
                }

				// The batch was already cleared above, so when the window is open these deletions
				// are dropped, not deferred.
				lock (otherWindowShowingClosingLockObj)
				{
					if (otherWindowShown)
					{
						return;
					}
				}

				CmpProcessCreation.StartReminderSystem(string.Format("{0} \"{1}\"", "AAA5C93F380EF7BDF5382ACF33654134", copyList.Count));
			}
		}

		void TrashMonitorNtServiceAutomaticCleanupWindowIsOpenChanged(bool newState)
		{
			lock (otherWindowShowingClosingLockObj)
			{
				otherWindowShown = newState;
			}
		}

		void TrashMonitorNtServiceInstanceChanged(WCFServices.TrashMonitor.TrashMonitorNTService newInstance,
		                                          WCFServices.TrashMonitor.TrashMonitorNTService oldInstance)
		{
			// Moving the handler from the old instance to the new one keeps a single subscription,
			// so only the current service updates the flag.
			if (oldInstance != null)
			{
				oldInstance.AutomaticCleanupWindowIsOpenChanged -= TrashMonitorNtServiceAutomaticCleanupWindowIsOpenChanged;
			}

			if (newInstance != null)
			{
				newInstance.AutomaticCleanupWindowIsOpenChanged += TrashMonitorNtServiceAutomaticCleanupWindowIsOpenChanged;
			}			
		}
	}
}
