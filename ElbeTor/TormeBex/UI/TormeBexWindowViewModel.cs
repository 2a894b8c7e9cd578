/*
 * Drives the update window. The constructor wires the commands, picks the starting state and
 * starts an update check. The check's completion either switches to the latest-version state,
 * loads release notes for the update it found, or sets an error. From the release-notes state the
 * user can install, skip, open more info or close. Installing subscribes to the download events,
 * and a valid download is handed to the installer, after which the window closes on a dispatcher
 * and the configured pre-updater hook runs. The feed in updateRss is shared by the install, skip,
 * more-info and release-notes code.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using ElbeTor.AllaRo.UI.Common.MVVM;
using ElbeTor.TormeBex.API;
using ElbeTor.TormeBex.API.Args;
using ElbeTor.TormeBex.RSS;
using ElbeTor.TormeBex.UI.States;
using System.Windows.Threading;
using ElbeTor.TormeBex.UI.Localization;

namespace ElbeTor.TormeBex.UI
{
    internal class TormeBexWindowViewModel : PropertyChangedClass
    {
        /// <summary>
        /// This single framework instance produces every check, download and release-notes event
        /// this view model reacts to, and it is also the one that is cancelled.
        /// </summary>
        private UpdatesFramework updatesFramework = new UpdatesFramework(); 
        /// <summary>
        /// Holds a feed only once one is passed to the constructor or a check reports an update.
        /// Install, skip and more-info read it, and more-info reads its first item.
        /// </summary>
        private XMLRss updateRss;

        /// <summary>
        /// The window this view model drives. Every command and completion path that ends the
        /// session closes it.
        /// </summary>
        private System.Windows.Window _parentTormeBexWindow;

        //Current State
        private UpdateStates currentState;
        public UpdateStates CurrentState
        {
            get { return currentState; }
            set
            {
                currentState = value;
                OnPropertyChanged("CurrentState");
            }
        }

        //ReleaseNotesLink
        private string releaseNotesLink;
        public string ReleaseNotesLink
        {
            get { return releaseNotesLink; }
            set
            {
                releaseNotesLink = value;
                OnPropertyChanged("ReleaseNotesLink");
            }
        }

        //ReleaseNotes
        private string releaseNotes;
        public string ReleaseNotes
        {
            get { return releaseNotes; }
            set
            {
                releaseNotes = value;
                OnPropertyChanged("ReleaseNotes");
            }
        }

        //UpdateDescription
        private string updateDescription;
        public string UpdateDescription
        {
            get { return updateDescription; }
            set
            {
                updateDescription = value;
                OnPropertyChanged("UpdateDescription");
            }
        }

        //Download Progress
        private double downloadProgress;
        public double DownloadProgress
        {
            get { return downloadProgress; }
            set
            {
                downloadProgress = value;
                OnPropertyChanged("DownloadProgress");
            }
        }

        //Download In Progress
        private bool downloadInProgress;
        public bool DownloadInProgress
        {
            get { return downloadInProgress; }
            set
            {
                downloadInProgress = value;
                OnPropertyChanged("DownloadInProgress");
            }
        }

        //Error
        private string error;
        public string Error
        {
            get { return error; }
            set
            {
                error = value;
                OnPropertyChanged("Error");
            }
        }

        private bool hasDownloadError;
        public bool HasDownloadError
        {
            get { return hasDownloadError; }
            set
            {
                hasDownloadError = value;
                OnPropertyChanged("HasDownloadError");
            }
        }


        private bool automaticallyCheck;

        public bool AutomaticallyCheck
        {
            get { return automaticallyCheck; }
            set
            {
                automaticallyCheck = value;
                OnPropertyChanged("AutomaticallyCheck");
                // Persisted on every assignment, even when the value is unchanged. The constructor
                // writes the backing field directly, so loading the stored setting neither writes
                // it back nor raises a change.
                TormeBexFrameworkSettings.SetCheckForUpdatesAutomatically(value);
            }
        }

        private bool showMoreInfoButton;

        public bool ShowMoreInfoButton
        {
            get { return showMoreInfoButton; }
            set
            {
                showMoreInfoButton = value;
                OnPropertyChanged("ShowMoreInfoButton");
            }
        }

        #region Commands
        public ICommand CheckUpdatesCancelCommand { get; set; }
        public ICommand LatestVersionQuitCommand { get; set; }
        public ICommand ReleaseNotesInstallUpdateCommand { get; set; }
        public ICommand ReleaseNotesCancelUpdateCommand { get; set; }
        public ICommand ReleaseNotesCloseCommand { get; set; }
        public ICommand ReleaseNotesSkipVersionCommand { get; set; }
        public ICommand ReleaseNotesMoreInfoCommand { get; set; }
        #endregion 

        /// <summary>
        /// The initializer captures the dispatcher of the constructing thread. The constructor then
        /// replaces it with the window's dispatcher, which is used when no WPF Application object
        /// exists.
        /// </summary>
        private System.Windows.Threading.Dispatcher CurrentDispatcherWindow = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        

        /// <summary>
        /// Инициализация модели отображения
        /// </summary>
        /// <param name="tormeBexWindow">Окно обновления</param>
        public TormeBexWindowViewModel(System.Windows.Window tormeBexWindow, XMLRss xmlRss = null)
        {
            _parentTormeBexWindow = tormeBexWindow;
            CurrentDispatcherWindow = _parentTormeBexWindow.Dispatcher;

            //InitData
            automaticallyCheck = TormeBexFrameworkSettings.CheckForUpdatesAutomatically;

            //Init commands
            CheckUpdatesCancelCommand = new DelegateCommand(CheckUpdatesCancel);
            LatestVersionQuitCommand = new DelegateCommand(LatestVersionQuit);
            ReleaseNotesInstallUpdateCommand = new DelegateCommand(ReleaseNotesInstallUpdate);
            ReleaseNotesCancelUpdateCommand = new DelegateCommand(ReleaseNotesCancelUpdate);
            ReleaseNotesCloseCommand = new DelegateCommand(ReleaseNotesClose);
            ReleaseNotesSkipVersionCommand = new DelegateCommand(ReleaseNotesSkipVersion);
            ReleaseNotesMoreInfoCommand = new DelegateCommand(ReleaseNotesMoreInfo);

            // A feed passed in shows its release notes at once. The check below still runs either
            // way, and if it reports an update, that feed replaces this one and the notes are
            // prepared again.
            if(xmlRss != null)
            {
                CurrentState = UpdateStates.ReleaseNotesState;
                updateRss = xmlRss;
                PrepareReleaseNotes(xmlRss);
            }
            else
            {
                CurrentState = UpdateStates.CheckUpdatesState;
            }
 
            // The handler is attached before CheckUpdates, so a completion raised during the call
            // is still received.
            updatesFramework.CheckUpdateCompleted += UpdatesFrameworkOnCheckUpdateCompleted;
            updatesFramework.CheckUpdates();
        }

        #region Commands methods


        private void CheckUpdatesCancel(object arg)
        {
            // The framework is cancelled before the window closes.
            updatesFramework.CancelUpdate();
            _parentTormeBexWindow.Close();
        }

        private void LatestVersionQuit(object arg)
        {
            _parentTormeBexWindow.Close();
        }

        private void ReleaseNotesCancelUpdate(object arg)
        {
            updatesFramework.CancelUpdate();
        }

        private void ReleaseNotesInstallUpdate(object arg)
        {
            // Guests get an error message, and no handlers are attached and no download starts.
            if (updatesFramework.IsGuest())
            {
                HasDownloadError = true;
                Error = Texts.Current.Errors_GuestPermissions;
                return;
            }

            // Handlers are attached before the download starts so its first events are received,
            // and once only, so a retry does not install twice.
            updatesFramework.DownloadCompleted -= UpdatesFrameworkOnDownloadCompleted;
            updatesFramework.DownloadCanceled -= UpdatesFrameworkOnDownloadCanceled;
            updatesFramework.DownloadProgressChanged -= UpdatesFrameworkOnDownloadProgressChanged;
            updatesFramework.DownloadCompleted += UpdatesFrameworkOnDownloadCompleted;
            updatesFramework.DownloadCanceled += UpdatesFrameworkOnDownloadCanceled;
            updatesFramework.DownloadProgressChanged += UpdatesFrameworkOnDownloadProgressChanged;
            // Set before the download starts so the view shows progress at once. Only the
            // completed handler clears it. The cancel handler closes the window instead.
            DownloadInProgress = true;
            updatesFramework.DownloadUpdate(updateRss);
        }


        private void ReleaseNotesClose(object arg)
        {
            _parentTormeBexWindow.Close();
        }

        private void ReleaseNotesSkipVersion(object arg)
        {
            // The skipped version is saved from updateRss before the window closes.
            SaveSkipThisVersion();
            _parentTormeBexWindow.Close();
        }


        private void ReleaseNotesMoreInfo(object arg)
        {
            Uri moreInfoUri;
            if (Uri.TryCreate(updateRss.Items[0].Link, UriKind.Absolute, out moreInfoUri)
                && (moreInfoUri.Scheme == Uri.UriSchemeHttp || moreInfoUri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(moreInfoUri.AbsoluteUri);
            }
            _parentTormeBexWindow.Close();
        }

        #endregion
        #region Events methods
        /// <summary>
        /// Событие для случая отмены загрузки обновления
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="downloadCanceldEventArgs"></param>
        private void UpdatesFrameworkOnDownloadCanceled(object sender, DownloadCanceldEventArgs downloadCanceldEventArgs)
        {
            // Close runs through a dispatcher because the event may arrive on another thread. The
            // application's dispatcher is preferred, and the window's is used when no Application
            // exists.
            if (System.Windows.Application.Current != null)
            {
                // Invoke blocks the raising thread until the window has closed.
                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                                                                 {
                                                                     _parentTormeBexWindow.Close();
                                                                 }), new object[0]);
            }
            else
            {
                CurrentDispatcherWindow.Invoke((Action)(() =>
                {
                    _parentTormeBexWindow.Close();
                }), new object[0]);
            } 
        }

        /// <summary>
        /// Событие изменения прогресса загрузки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="downloadProgressEventArgs"></param>
        private void UpdatesFrameworkOnDownloadProgressChanged(object sender, DownloadProgressEventArgs downloadProgressEventArgs)
        {
            // The percent from the framework is copied without scaling or clamping.
            DownloadProgress = downloadProgressEventArgs.Percent;
        }


        /// <summary>
        /// Событие завершения загрузки обновления
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="downloadCompletedEventArgs"></param>
        private void UpdatesFrameworkOnDownloadCompleted(object sender, DownloadCompletedEventArgs downloadCompletedEventArgs)
        {
            // Cleared before the outcome is examined, so the progress display stops on success and
            // on every error path alike.
            DownloadInProgress = false;

            // Outcomes are checked in order. Null arguments give the generic download error, an
            // invalid download gives the validation error, and a valid download the installer
            // cannot start gives the could-not-run error.
            if (downloadCompletedEventArgs != null)
            {
                if (downloadCompletedEventArgs.IsValid)
                {
                    // Any closing and the hook run only after the installer reports that it
                    // started.
                    if (updatesFramework.InstallUpdate())
                    {
                        if (System.Windows.Application.Current != null)
                        {
                            // BeginInvoke queues the work without waiting. The window is closed
                            // first and the pre-updater hook runs after it. An exception from
                            // either is swallowed, and if Close throws, the hook is skipped.
                            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(
                                                 () =>
                                                 {
                                                     try
                                                     {
                                                         _parentTormeBexWindow.Close();
                                                         if (TormeBexFrameworkSettings.ActionBeforeStartUpdater != null)
                                                         {
                                                             TormeBexFrameworkSettings.ActionBeforeStartUpdater();
                                                         }
                                                     }
                                                     catch
                                                     {
                                                         //nothing
                                                     }
                                                 }), new object[0]);
                        }
                        else
                        {
                            // Same close-then-hook sequence as above, queued on the window's own
                            // dispatcher when no Application exists.
                            CurrentDispatcherWindow.BeginInvoke((Action)(
                                                 () =>
                                                 {
                                                     try
                                                     {
                                                         _parentTormeBexWindow.Close();
                                                         if (TormeBexFrameworkSettings.ActionBeforeStartUpdater != null)
                                                         {
                                                             TormeBexFrameworkSettings.ActionBeforeStartUpdater();
                                                         }
                                                     }
                                                     catch
                                                     {
                                                         //nothing
                                                     }
                                                 }), new object[0]);
                        } 
                    }
                    else
                    {
                        // These error paths leave the window open with the message shown instead
                        // of closing it.
                        HasDownloadError = true;
                        Error = Texts.Current.Errors_CouldNotRunUpdate;
                    }
                }
                else
                {
                    HasDownloadError = true;
                    Error = Texts.Current.Errors_DownloadValidationError;                    
                }
            }
            else
            {
                HasDownloadError = true;
                Error = Texts.Current.Errors_DownloadError;
            }
        }

        /// <summary>
        /// Событие заверщения проверки обновления
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="updateCheckCompletedEventArgs"></param>
        private void UpdatesFrameworkOnCheckUpdateCompleted(object sender, UpdateCheckCompletedEventArgs updateCheckCompletedEventArgs)
        {
            // The three checks are independent ifs. Exactly one of them acts for each reason, and
            // any reason other than the two known outcomes falls to the error block.
            if(updateCheckCompletedEventArgs.Reason == UpdateCheckResults.UpdateDoesNotExist)
            {
                CurrentState = UpdateStates.LatestVersionState;
            }
      

            if (updateCheckCompletedEventArgs.Reason == UpdateCheckResults.UpdateExist)
            {
                //prepare release notes state
                updateRss = updateCheckCompletedEventArgs.FinalUpdateRss;
                // The new feed is stored before the notes are prepared, so later install, skip and
                // more-info calls use this feed.
                PrepareReleaseNotes(updateRss);
            }

             if (updateCheckCompletedEventArgs.Reason != UpdateCheckResults.UpdateExist
                && updateCheckCompletedEventArgs.Reason != UpdateCheckResults.UpdateDoesNotExist)
             {
                 // Set for every failing reason, even though this is a check and not a download.
                 HasDownloadError = true;
                 switch (updateCheckCompletedEventArgs.Reason)
                 {
                     // A validation error sets the flag but leaves Error unchanged. The same holds
                     // for any reason not listed here.
                     case UpdateCheckResults.ValidationError:
                         break;
                     case UpdateCheckResults.ConnectionProblem:
                         Error = Texts.Current.Errors_NoInternetConnectionError;
                         break;
                     // Check and parse failures share one message.
                     case UpdateCheckResults.CheckError:
                     case UpdateCheckResults.ParseError:
                         Error =  Texts.Current.Errors_CheckError;
                         break;
                 }
             }
        }

        #endregion

        private void  SaveSkipThisVersion()
        {
            // The framework receives the whole feed and decides what to store from it.
            updatesFramework.SaveSkipThisVersion(updateRss);
        }

        private void PrepareReleaseNotes(XMLRss xmlRss)
        {
             // The lambda captures the feed passed to this call. Each call subscribes one more
             // handler.
             updatesFramework.ReleaseNotesDownloadCompleted += (o, args) =>
                {
                    // Non-empty HTML is shown inline. A null or empty result falls back to
                    // exposing the first item's release-notes link instead.
                    if (!string.IsNullOrEmpty(args.HTML))
                    {
                        ReleaseNotes = args.HTML;
                    }
                    else
                    {
                        ReleaseNotesLink = xmlRss.Items[0].ReleaseNotesLink;
                    }
                };

             // The request starts only after the handler is attached, so a completion raised
             // during the call is not missed.
             updatesFramework.DownloadReleaseNotes(xmlRss.Items[0].ReleaseNotesLink);


            // The description format receives the feed title, the first item's title and the
            // running application version, in that argument order.
            UpdateDescription = string.Format(Texts.Current.ReleaseNotes_Description, xmlRss.Title,
                                                      xmlRss.Items[0].Title, AllaRo.AllaRoSettings.ApplicationVersion);

            // The more-info button is shown only when the first item has a link. The flag is never
            // cleared here, so it stays true if a later feed has none.
            if (!string.IsNullOrEmpty(xmlRss.Items[0].Link))
            {
                ShowMoreInfoButton = true;
            }

            // The state changes last, so the view switches panels after the description and button
            // flags are already set.
            CurrentState = UpdateStates.ReleaseNotesState;
        }
    }
}
