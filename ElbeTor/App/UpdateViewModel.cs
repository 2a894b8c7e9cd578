/*
 * Backs an update dialog for a WPF window. The constructor either shows release notes for a feed
 * it is given or sets a different state, then hands OnUpdateCheckCompleted to its UpdatesFramework
 * instance. A completed check, the download events and seven DelegateCommands all update the same
 * notifying properties for state, notes, progress, flags and error text. updateFeed is shared
 * state: the constructor or a check result sets it, and install, skip and more-info read it.
 * Download handlers are attached just before a download starts, and their close or finish work is
 * queued on a dispatcher rather than run in the handler.
 */
#pragma warning disable 1591

namespace App
{
	internal class UpdateViewModel : ElbeTor.AllaRo.UI.Common.MVVM.PropertyChangedClass
	{
		/// <summary>
		/// Stays null until the constructor receives a feed or OnUpdateCheckCompleted stores one;
		/// these are the only two places that assign it.
		/// </summary>
		private ElbeTor.TormeBex.RSS.XMLRss updateFeed;
		System.Windows.Window window;
		OptionKind currentState;
		string releaseNotesLink;
		string releaseNotes;
		string updateDescription;
		double downloadProgress;
		bool downloadInProgress;
		string error;
		bool hasDownloadError;
		bool automaticallyCheck;
		bool showMoreInfoButton;
		System.Windows.Input.ICommand checkUpdatesCancelCommand;
		System.Windows.Input.ICommand latestVersionQuitCommand;
		System.Windows.Input.ICommand releaseNotesInstallUpdateCommand;
		System.Windows.Input.ICommand releaseNotesCancelUpdateCommand;
		System.Windows.Input.ICommand releaseNotesCloseCommand;
		System.Windows.Input.ICommand releaseNotesSkipVersionCommand;
		System.Windows.Input.ICommand releaseNotesMoreInfoCommand;
		ElbeTor.TormeBex.API.UpdatesFramework updatesFramework = new ElbeTor.TormeBex.API.UpdatesFramework();
		/// <summary>
		/// The initializer runs before the constructor body, which replaces this value with one
		/// derived from the owner window. The download handlers fall back to it when
		/// Holder0392.Call() gives null.
		/// </summary>
		System.Windows.Threading.Dispatcher dispatcher = InstanceHolder116.Call();
		public UpdateViewModel (System.Windows.Window ownerWindow, ElbeTor.TormeBex.RSS.XMLRss feed = default(ElbeTor.TormeBex.RSS.XMLRss))
		{
			window = ownerWindow;
			dispatcher = Holder0332.Invoke(window);
			// The starting value goes straight into the field, bypassing the AutomaticallyCheck
			// setter, so it is neither announced nor passed to SettingsHolder.
			automaticallyCheck = Holder005.Call();
			// Each of the seven DelegateCommands wraps one private handler and goes, with this, to
			// its own helper.
			InternalHolder94.Call(this, new ElbeTor.AllaRo.UI.Common.MVVM.DelegateCommand(OnCheckUpdatesCancel));
			InternalHolder27.Call(this, new ElbeTor.AllaRo.UI.Common.MVVM.DelegateCommand(OnLatestVersionQuit));
			InstanceHolder066.Call(this, new ElbeTor.AllaRo.UI.Common.MVVM.DelegateCommand(OnInstallUpdate));
			SingletonHolder046.Call(this, new ElbeTor.AllaRo.UI.Common.MVVM.DelegateCommand(OnCancelUpdate));
			Holder133.Call(this, new ElbeTor.AllaRo.UI.Common.MVVM.DelegateCommand(OnReleaseNotesClose));
			Holder0182.Call(this, new ElbeTor.AllaRo.UI.Common.MVVM.DelegateCommand(OnSkipVersion));
			HintSwatch.Call(this, new ElbeTor.AllaRo.UI.Common.MVVM.DelegateCommand(OnMoreInfo));
			// With a feed, the dialog goes straight to release notes and keeps the feed for later
			// install, skip and more-info calls. Without one, only the state is set, and
			// updateFeed stays null until a check result supplies it.
			if (feed != null)
			{
				StateHolder.Call(this, (OptionKind)ConstantTable.Get(476));
				updateFeed = feed;
				ShowReleaseNotes(feed);
			}
			else
			{
				StateHolder.Call(this, (OptionKind)ConstantTable.Get(480));
			}
			// The completion handler is handed over before the next framework call, so a result
			// produced during that call has a handler. This happens even when a feed was passed
			// in.
			SharedHolder031.Invoke(updatesFramework, OnUpdateCheckCompleted);
			SharedHolder029.Invoke(updatesFramework);
		}
		public OptionKind CurrentState
		{
			get
			{
				return currentState;
			}
			set
			{
				currentState = value;
				// Every notifying setter follows this pattern: store first, then pass this and a
				// table string to the same helper, so anything that call triggers sees the new
				// value.
				SingletonHolder086.Call(this, StringTable.Get(1674));
			}
		}
		public string ReleaseNotesLink
		{
			get
			{
				return releaseNotesLink;
			}
			set
			{
				releaseNotesLink = value;
				SingletonHolder086.Call(this, StringTable.Get(1699));
			}
		}
		public string ReleaseNotes
		{
			get
			{
				return releaseNotes;
			}
			set
			{
				releaseNotes = value;
				SingletonHolder086.Call(this, StringTable.Get(1732));
			}
		}
		public string UpdateDescription
		{
			get
			{
				return updateDescription;
			}
			set
			{
				updateDescription = value;
				SingletonHolder086.Call(this, StringTable.Get(1757));
			}
		}
		public double DownloadProgress
		{
			get
			{
				return downloadProgress;
			}
			set
			{
				downloadProgress = value;
				SingletonHolder086.Call(this, StringTable.Get(1792));
			}
		}
		public bool DownloadInProgress
		{
			get
			{
				return downloadInProgress;
			}
			set
			{
				downloadInProgress = value;
				SingletonHolder086.Call(this, StringTable.Get(1825));
			}
		}
		public string Error
		{
			get
			{
				return error;
			}
			set
			{
				error = value;
				SingletonHolder086.Call(this, StringTable.Get(1862));
			}
		}
		public bool HasDownloadError
		{
			get
			{
				return hasDownloadError;
			}
			set
			{
				hasDownloadError = value;
				SingletonHolder086.Call(this, StringTable.Get(1873));
			}
		}
		public bool AutomaticallyCheck
		{
			get
			{
				return automaticallyCheck;
			}
			set
			{
				automaticallyCheck = value;
				SingletonHolder086.Call(this, StringTable.Get(1906));
				// Unlike the other setters, this one also passes the new value on to
				// SettingsHolder after the notification.
				SettingsHolder.Call(value);
			}
		}
		public bool ShowMoreInfoButton
		{
			get
			{
				return showMoreInfoButton;
			}
			set
			{
				showMoreInfoButton = value;
				SingletonHolder086.Call(this, StringTable.Get(1943));
			}
		}
		/// <summary>
		/// The command setters only store the value; unlike the state and text properties, no
		/// helper call follows.
		/// </summary>
		public System.Windows.Input.ICommand CheckUpdatesCancelCommand
		{
			get
			{
				return checkUpdatesCancelCommand;
			}
			set
			{
				checkUpdatesCancelCommand = value;
			}
		}
		public System.Windows.Input.ICommand LatestVersionQuitCommand
		{
			get
			{
				return latestVersionQuitCommand;
			}
			set
			{
				latestVersionQuitCommand = value;
			}
		}
		public System.Windows.Input.ICommand ReleaseNotesInstallUpdateCommand
		{
			get
			{
				return releaseNotesInstallUpdateCommand;
			}
			set
			{
				releaseNotesInstallUpdateCommand = value;
			}
		}
		public System.Windows.Input.ICommand ReleaseNotesCancelUpdateCommand
		{
			get
			{
				return releaseNotesCancelUpdateCommand;
			}
			set
			{
				releaseNotesCancelUpdateCommand = value;
			}
		}
		public System.Windows.Input.ICommand ReleaseNotesCloseCommand
		{
			get
			{
				return releaseNotesCloseCommand;
			}
			set
			{
				releaseNotesCloseCommand = value;
			}
		}
		public System.Windows.Input.ICommand ReleaseNotesSkipVersionCommand
		{
			get
			{
				return releaseNotesSkipVersionCommand;
			}
			set
			{
				releaseNotesSkipVersionCommand = value;
			}
		}
		public System.Windows.Input.ICommand ReleaseNotesMoreInfoCommand
		{
			get
			{
				return releaseNotesMoreInfoCommand;
			}
			set
			{
				releaseNotesMoreInfoCommand = value;
			}
		}
		private void OnCheckUpdatesCancel(object parameter)
		{
			// This is the same framework call as OnCancelUpdate, followed by the window helper
			// that the close and quit handlers also use.
			SingletonHolder029.Invoke(updatesFramework);
			Holder014.Invoke(window);
		}
		private void OnLatestVersionQuit(object parameter)
		{
			Holder014.Invoke(window);
		}
		private void OnCancelUpdate(object parameter)
		{
			SingletonHolder029.Invoke(updatesFramework);
		}
		private void OnInstallUpdate(object parameter)
		{
			// When this framework call returns true, no download starts. The flag-and-text pair
			// set here is the same pair that the download and check error paths use.
			if (SingletonHolder056.Invoke(updatesFramework))
			{
				InstanceHolder097.Call(this, ConstantTable.Get(388) != 0);
				SingletonHolder40.Call(this, LayoutPalette.Invoke(CursorSwatch.Call()));
			}
			else
			{
				// Download handlers are attached before the download starts so no early progress
				// or completion event is lost, and once only, so a retry does not install twice.
				updatesFramework.DownloadCompleted -= OnDownloadCompleted;
				updatesFramework.DownloadCanceled -= OnDownloadCanceled;
				updatesFramework.DownloadProgressChanged -= OnDownloadProgress;
				Holder1142.Invoke(updatesFramework, OnDownloadCompleted);
				Holder150.Invoke(updatesFramework, OnDownloadCanceled);
				SingletonHolder024.Invoke(updatesFramework, OnDownloadProgress);
				// Called before the download starts. OnDownloadCompleted calls the same helper
				// first, whatever the outcome.
				SingletonHolder101.Call(this, ConstantTable.Get(392) != 0);
				// Uses the feed passed to the constructor, or the one stored by
				// OnUpdateCheckCompleted.
				ProtectedHolder01.Invoke(updatesFramework, updateFeed);
			}
		}
		private void OnReleaseNotesClose(object parameter)
		{
			Holder014.Invoke(window);
		}
		private void OnSkipVersion(object parameter)
		{
			SkipCurrentVersion();
			Holder014.Invoke(window);
		}
		private void OnMoreInfo(object parameter)
		{
			// Reads from updateFeed, so the constructor or a completed check must have set the
			// feed before this command runs.
			WriterHolder.Call(ProtectedHolder59.Invoke(ProtectedHolder54.Invoke(Holder0072.Invoke(updateFeed), ConstantTable.Get(396))));
			Holder014.Invoke(window);
		}
		private void OnDownloadCanceled(object sender, ElbeTor.TormeBex.API.Args.DownloadCanceldEventArgs e)
		{
			// When Holder0392.Call() gives an object, the close is queued on a dispatcher derived
			// from it, using the helper the constructor applies to the window. Otherwise it is
			// queued on the stored dispatcher field.
			if ((object)Holder0392.Call() != null)
			{
				DispatchHolder.Invoke(Holder0332.Invoke(Holder0392.Call()), new System.Action(CloseWindowViaApplication), ObjectArrayCreator.CreateArray(ConstantTable.Get(400)));
			}
			else
			{
				DispatchHolder.Invoke(dispatcher, new System.Action(CloseWindowViaOwner), ObjectArrayCreator.CreateArray(ConstantTable.Get(404)));
			}
		}
		private void OnDownloadProgress(object sender, ElbeTor.TormeBex.API.Args.DownloadProgressEventArgs e)
		{
			// Passes a value taken from the event args straight through, with no scaling or range
			// check here.
			InstanceHolder049.Call(this, HeaderPalette.Invoke(e));
		}
		private void OnDownloadCompleted(object sender, ElbeTor.TormeBex.API.Args.DownloadCompletedEventArgs e)
		{
			// This runs before the outcome is tested, so the same value is set on success and on
			// every failure branch.
			SingletonHolder101.Call(this, ConstantTable.Get(408) != 0);
			// Three failure cases lead to the error flag and text, each with text from a different
			// helper: null args, a false test on the args, and then a false framework call. The
			// finish is queued only when all three pass.
			if (e != null)
			{
				if (Holder117.Invoke(e))
				{
					if (SingletonHolder028.Invoke(updatesFramework))
					{
						// Makes the same dispatcher choice as OnDownloadCanceled, but queues
						// through Holder0192 instead of DispatchHolder.
						if ((object)Holder0392.Call() != null)
						{
							Holder0192.Invoke(Holder0332.Invoke(Holder0392.Call()), new System.Action(FinishInstallViaApplication), ObjectArrayCreator.CreateArray(ConstantTable.Get(412)));
						}
						else
						{
							Holder0192.Invoke(dispatcher, new System.Action(FinishInstallViaOwner), ObjectArrayCreator.CreateArray(ConstantTable.Get(416)));
						}
					}
					else
					{
						InstanceHolder097.Call(this, ConstantTable.Get(420) != 0);
						SingletonHolder40.Call(this, Holder1032.Invoke(CursorSwatch.Call()));
					}
				}
				else
				{
					InstanceHolder097.Call(this, ConstantTable.Get(424) != 0);
					SingletonHolder40.Call(this, InstanceHolder086.Invoke(CursorSwatch.Call()));
				}
			}
			else
			{
				InstanceHolder097.Call(this, ConstantTable.Get(428) != 0);
				SingletonHolder40.Call(this, Holder0822.Invoke(CursorSwatch.Call()));
			}
		}
		private void OnUpdateCheckCompleted(object sender, ElbeTor.TormeBex.API.Args.UpdateCheckCompletedEventArgs e)
		{
			// The result is read afresh for each test. The tests are separate ifs, not else-ifs,
			// so a match in one does not stop the later ones from running.
			if ((int)InstanceHolder041.Invoke(e) == ConstantTable.Get(432))
			{
				StateHolder.Call(this, (OptionKind)ConstantTable.Get(436));
			}
			if ((int)InstanceHolder041.Invoke(e) == ConstantTable.Get(440))
			{
				// Stores the feed before showing it, so later install, skip and more-info calls
				// use this check's feed.
				updateFeed = FeedHolder.Invoke(e);
				ShowReleaseNotes(updateFeed);
			}
			if ((int)InstanceHolder041.Invoke(e) != ConstantTable.Get(444))
			{
				if ((int)InstanceHolder041.Invoke(e) != ConstantTable.Get(448))
				{
					InstanceHolder097.Call(this, ConstantTable.Get(452) != 0);
					// Validation, check and parse errors share one text, and a connection problem
					// gets another. Any other result reaching here sets the flag but leaves the
					// text unchanged.
					switch (InstanceHolder041.Invoke(e))
					{
						case ElbeTor.TormeBex.API.UpdateCheckResults.ValidationError:
						case ElbeTor.TormeBex.API.UpdateCheckResults.CheckError:
						case ElbeTor.TormeBex.API.UpdateCheckResults.ParseError:
							SingletonHolder40.Call(this, SingletonHolder025.Invoke(CursorSwatch.Call()));
							break;
						case ElbeTor.TormeBex.API.UpdateCheckResults.ConnectionProblem:
							SingletonHolder40.Call(this, ProtectedHolder139.Invoke(CursorSwatch.Call()));
							break;
					}
				}
			}
		}
		/// <summary>
		/// Passes the stored feed, so skipping records the version passed in or from the last
		/// completed check.
		/// </summary>
		private void SkipCurrentVersion()
		{
			InstanceHolder141.Invoke(updatesFramework, updateFeed);
		}
		private void ShowReleaseNotes(ElbeTor.TormeBex.RSS.XMLRss feed)
		{
			// The release-notes handler is handed over before the framework call that uses the
			// feed, the same order the constructor follows.
			InstanceHolder087.Invoke(updatesFramework, OnReleaseNotesDownloaded);
			Holder108.Invoke(updatesFramework, ProtectedHolder13.Invoke(ProtectedHolder54.Invoke(Holder0072.Invoke(feed), ConstantTable.Get(456))));
			RadioPalette.Call(this, SingletonHolder46.Call(SharedHolder011.Invoke(CursorSwatch.Call()), Holder0932.Invoke(feed), Holder011.Invoke(ProtectedHolder54.Invoke(Holder0072.Invoke(feed), ConstantTable.Get(460))), Holder0482.Call()));
			// The flag is set only when the check on this feed value is false; nothing in this
			// method clears it.
			if (!StringChecker.Call(ProtectedHolder59.Invoke(ProtectedHolder54.Invoke(Holder0072.Invoke(feed), ConstantTable.Get(464)))))
			{
				SharedHolder067.Call(this, ConstantTable.Get(468) != 0);
			}
			// The state is set last, after the description and the flag are in place.
			StateHolder.Call(this, (OptionKind)ConstantTable.Get(472));
			// This local function captures the feed parameter, so its fallback reads this call's
			// feed even if updateFeed changes later.
			void OnReleaseNotesDownloaded(object sender, ElbeTor.TormeBex.API.Args.ReleaseNotesDownloadCompletedEventArgs e)
			{
				// Uses the text from the event args when its check is false; otherwise falls back
				// to a value derived from the captured feed.
				if (!StringChecker.Call(SingletonHolder019.Invoke(e)))
				{
					InstanceHolder121.Call(this, SingletonHolder019.Invoke(e));
				}
				else
				{
					SharedHolder132.Call(this, ProtectedHolder13.Invoke(ProtectedHolder54.Invoke(Holder0072.Invoke(feed), ConstantTable.Get(9884))));
				}
			}
		}
		/// <summary>
		/// Same body as CloseWindowViaOwner; the two differ only in which dispatcher queues them.
		/// </summary>
		private void CloseWindowViaApplication()
		{
			Holder014.Invoke(window);
		}
		private void CloseWindowViaOwner()
		{
			Holder014.Invoke(window);
		}
		/// <summary>
		/// Same body as FinishInstallViaOwner; the two differ only in which dispatcher queues them.
		/// The empty catch keeps any exception from escaping the queued action. If closing the
		/// window throws, the follow-up call is skipped.
		/// </summary>
		private void FinishInstallViaApplication()
		{
			try
			{
				Holder014.Invoke(window);
				if (InternalHolder102.Call() != null)
				{
					Holder0802.Invoke(InternalHolder102.Call());
				}
			}
			catch
			{
			}
		}
		private void FinishInstallViaOwner()
		{
			try
			{
				Holder014.Invoke(window);
				if (InternalHolder102.Call() != null)
				{
					Holder0802.Invoke(InternalHolder102.Call());
				}
			}
			catch
			{
			}
		}
	}
}
