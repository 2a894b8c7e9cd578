using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Alvario.Common.ApplicationConstants;
using Alvario.Common.Helper;
using Alvario.Infrastructure.Uninstall.Interfaces;
using Alvario.Modules.Uninstall.Explorer;
using CleanMyPC.Common;
using CleanMyPC.Promo;
using CleanMyPC.Promo.Models.AvailabilityRules;
using CleanMyPCService.Helpers;
using CleanMyPCService.ReminderWatchers;
using CleanMyPCService.ReminderWatchers.Controller;
using CleanMyPCService.ReminderWatchers.Utilities;
using CleanMyPCService.WCFServices.TrashMonitor;
using RegistryCleaner;
using Xunit;

namespace Tests.ReminderWatchers
{
	/// <summary>
	/// Static settings, flags and the event subscription are reset in Dispose so one test cannot
	/// leak into the next.
	/// </summary>
	public class ReminderWatchersTests : IDisposable
	{
		/// <summary>
		/// First argument of every trash reminder start, compared verbatim.
		/// </summary>
		const string TrashArg = "AAA5C93F380EF7BDF5382ACF33654134";
		readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		/// <summary>
		/// Receives the arguments of every reminder start raised through
		/// CmpProcessCreation.ReminderSystemStarted.
		/// </summary>
		readonly BlockingCollection<string> started = new BlockingCollection<string>();

		class InstalledProgram : IInstalledProgramModel { }

		public ReminderWatchersTests()
		{
			// Settings files go to this test's own folder. Invalidate drops anything already
			// loaded from the previous path.
			UserSettings.FilePath = Path.Combine(folder, "UserSettings.xml");
			ReminderSettings.FilePath = Path.Combine(folder, "ReminderSettings.xml");
			UserSettings.Current.Invalidate();
			ReminderSettings.Current.Invalidate();
			CmpProcessCreation.ReminderSystemStarted += started.Add;
		}

		public void Dispose()
		{
			CmpProcessCreation.ReminderSystemStarted -= started.Add;
			CmpProcessCreation.FullScreenProgramActive = false;
			RegularDiscountAvailabilityRuleSet.Available = false;
			PromoSet.CurrentPromoId = null;
			TrashMonitorNTService.Instance = null;
			if (Directory.Exists(folder)) Directory.Delete(folder, true);
		}

		/// <summary>
		/// Waits up to the given seconds for the next start and returns null if none comes. Zero
		/// makes it a check that does not block.
		/// </summary>
		string NextStart(int seconds = 10) => started.TryTake(out var arguments, TimeSpan.FromSeconds(seconds)) ? arguments : null;

		/// <summary>
		/// Reaches non-public instance methods by name. A renamed or overloaded method fails here
		/// rather than in the assertion.
		/// </summary>
		static object Call(object watcher, string method, params object[] arguments) =>
			watcher.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(watcher, arguments);

		[Fact]
		public void TheControllerStartsTheWatchersAndDeletedPathsMakeOneTrashReminder()
		{
			var controller = new ReminderWatchersController();
			controller.Start();
			try
			{
				CleanMyPCWacther.OnFileSystemEntryDeleted("/tmp/a");
				CleanMyPCWacther.OnFileSystemEntryDeleted("/tmp/b");
				CleanMyPCWacther.OnFileSystemEntryDeleted("/tmp/c");
				// Three deletions make one start carrying the count "3", not one start per path.
				Assert.Equal(TrashArg + " \"3\"", NextStart());
			}
			finally
			{
				controller.Stop();
			}
			// Nothing is started after Stop.
			Assert.Empty(started);
		}

		[Fact]
		public void TheRecycleBatchPassesASpecialPathAndIsDroppedWhileCleanupRunsOrStopped()
		{
			var watcher = new RecycledFilesWatcher();
			TrashMonitorNTService.Instance = new TrashMonitorNTService();
			TrashMonitorNTService.Instance.AutomaticCleanupWindowIsOpen = true;
			watcher.Start();

			const string special = "/tmp/fileE352A979DEAE878B7F8E7ADCCDCA2B74";
			CleanMyPCWacther.OnFileSystemEntryDeleted(special);
			// The null is wrapped so the method gets one null argument; a bare null would be taken
			// as the whole params array.
			Call(watcher, "NotifyFilesDeleted", new object[] { null });
			// A batch holding this path passes the path itself instead of a count.
			Assert.Equal(TrashArg + " \"" + special + "\"", NextStart(0));

			CleanMyPCWacther.OnFileSystemEntryDeleted("/tmp/a");
			Call(watcher, "NotifyFilesDeleted", new object[] { null });
			TrashMonitorNTService.Instance.AutomaticCleanupWindowIsOpen = false;
			Call(watcher, "NotifyFilesDeleted", new object[] { null });
			// Neither call starts a reminder: one with the window still open and an ordinary path,
			// one with the window closed.
			Assert.Empty(started);

			CleanMyPCWacther.OnFileSystemEntryDeleted("/tmp/b");
			watcher.Stop();
			Call(watcher, "NotifyFilesDeleted", new object[] { null });
			// A deletion recorded before Stop is not reported after it.
			Assert.Empty(started);
		}

		[Fact]
		public void ADueRegistryScanIsRecordedAndMoreThan100ErrorsOpenTheReminder()
		{
			var watcher = new RegistryErrorsWatcher(new RemindersSynchronizationResolver());
			watcher.Start();
			try
			{
				RegistryScannerSpecialMasterClass.ErrorsFound = 12345;
				Call(watcher, "RegistryWatcherTimerCallback", new object[] { null });
				// The count is formatted with N0 in the current culture, so the group separator
				// follows the machine.
				Assert.Equal("FailedRegistryLaunchFreeIssuesFound " + 12345.ToString("N0"), NextStart());
				ReminderSettings.Current.Invalidate();
				// The scan date must already be saved: Invalidate rereads it from the settings
				// file.
				Assert.True(DateTime.Now - ReminderSettings.Current.BackgroundRegistryLastScannedDate < TimeSpan.FromMinutes(1));

				// Exactly 100 errors opens nothing; 101 opens nothing while a full-screen program
				// is active.
				Call(watcher, "OnRegistryScanCompleted", 100);
				Assert.Empty(started);
				CmpProcessCreation.FullScreenProgramActive = true;
				Call(watcher, "OnRegistryScanCompleted", 101);
				Assert.Empty(started);
			}
			finally
			{
				watcher.Stop();
			}
		}

		[Fact]
		public void FortyInstalledProgramsOpenTheUninstallerReminderOnceAndStopTheWatcher()
		{
			LightProgramsExplorer.InstalledPrograms = new ExplorerScanResult
			{
				InstalledProgramModels = Enumerable.Range(0, 40).Select(i => (IInstalledProgramModel)new InstalledProgram()).ToList(),
				Size = 1500000000
			};
			var watcher = new UninstallerAppsWatcher(new RemindersSynchronizationResolver());
			watcher.Start();
			try
			{
				Call(watcher, "UninstallerAppsWatcherTimerCallback", new object[] { null });
				// Arguments are the program count and the total size, in that order.
				Assert.Equal("UninstallerFirstUseReminder 40 1500000000", NextStart());
				var stopped = watcher.GetType().GetField("stopped", BindingFlags.Instance | BindingFlags.NonPublic);
				// The watcher stops on its own some time after the reminder, so the private flag
				// is polled.
				Assert.True(SpinWait.SpinUntil(() => (bool)stopped.GetValue(watcher), 5000));
				ReminderSettings.Current.Invalidate();
				Assert.True(ReminderSettings.Current.UninstallerFirstUseReminderWasShown);

				LightProgramsExplorer.InstalledPrograms.InstalledProgramModels.RemoveAt(0);
				// With the reminder already shown, a later scan of 39 programs starts nothing.
				Call(watcher, "OnApplicationsScanned", Task.FromResult(LightProgramsExplorer.InstalledPrograms));
				Assert.Empty(started);
			}
			finally
			{
				watcher.Stop();
				// Restored because InstalledPrograms is static and shared with other tests.
				LightProgramsExplorer.InstalledPrograms = new ExplorerScanResult();
			}
		}

		[Fact]
		public void TheDiscountReminderOpensOnceWhenThePromoRulesAllowIt()
		{
			var watcher = new RegularDiscountWatcher();
			// The reminder needs both the rule set to be available and the current promo to be
			// DiscountAfterFullScan.
			Assert.False((bool)Call(watcher, "GetIsRegularDiscountReminderShouldBeShown"));
			RegularDiscountAvailabilityRuleSet.Available = true;
			PromoSet.CurrentPromoId = "Other";
			Assert.False((bool)Call(watcher, "GetIsRegularDiscountReminderShouldBeShown"));
			PromoSet.CurrentPromoId = PromoConstants.DiscountAfterFullScan;

			watcher.Start();
			try
			{
				// Start shows the reminder without waiting for a timer tick.
				Assert.Equal("RegularDiscountReminder", NextStart());
				UserSettings.Current.Invalidate();
				Assert.True(UserSettings.Current.RegularDiscountNotificationShown);
				// Once RegularDiscountNotificationShown is saved, the timer does not show it
				// again.
				Call(watcher, "TimerCallback", new object[] { null });
				Assert.Empty(started);
			}
			finally
			{
				watcher.Stop();
			}
		}

		[Fact]
		public void NoReminderWhileTheNamedProcessRuns()
		{
			Assert.True(WatcherUtilities.GetIsCanRaiseReminder());

			Directory.CreateDirectory(folder);
			var program = Path.Combine(folder, "9C3C6033E2AF7E0496541C09F9BD9EE2");
			File.Copy("/bin/sleep", program);
			using (var process = Process.Start(program, "10"))
			{
				try
				{
					// The name is looked up with ".exe" appended. Polling allows for the process
					// list lagging behind the start.
					Assert.True(SpinWait.SpinUntil(() => ProcessHelper.IsProcessRunning("9C3C6033E2AF7E0496541C09F9BD9EE2.exe"), 5000));
					Assert.False(WatcherUtilities.GetIsCanRaiseReminder());
				}
				finally
				{
					// Killed so the test does not wait out the ten-second sleep.
					process.Kill();
					process.WaitForExit(5000);
				}
			}
		}

		[Fact]
		public void TheResolverSpacesTheScansAndShowsTheUninstallerReminderOnce()
		{
			var resolver = new RemindersSynchronizationResolver();
			// With no recorded scan date a scan is due. The spacing threshold lies between six and
			// eight days.
			Assert.True(resolver.ShouldRaiseRegistryErrorsReminder());
			ReminderSettings.Current.BackgroundRegistryLastScannedDate = DateTime.Now.AddDays(-6);
			Assert.False(resolver.ShouldRaiseRegistryErrorsReminder());
			ReminderSettings.Current.BackgroundRegistryLastScannedDate = DateTime.Now.AddDays(-8);
			Assert.True(resolver.ShouldRaiseRegistryErrorsReminder());

			Assert.True(resolver.ShouldRaiseUninstallerReminder(DateTime.MinValue));
			Assert.False(resolver.ShouldRaiseUninstallerReminder(DateTime.Now.AddHours(-1)));
			ReminderSettings.Current.UninstallerFirstUseReminderWasShown = true;
			// Once UninstallerFirstUseReminderWasShown is set, no date brings the reminder back.
			Assert.False(resolver.ShouldRaiseUninstallerReminder(DateTime.MinValue));
		}
	}
}
