/*
 * Backs a dialog for sending feedback, bug, support, crash and exception reports. It holds the
 * form fields, validates them through IDataErrorInfo and passes them to one shared
 * FeedbackFramework instance for sending. That instance's SendReportCompleted event decides the
 * outcome: close on success, offer retry, discard or save on failure, or save quietly when the
 * dialog was sent to the background. Each send starts a timer that shows a send-in-background
 * option after five seconds. SaveFormDetailed stores the form at most once per instance. LoadForm
 * restores a stored form during construction and waits for the view's content-rendered command
 * before showing a restore notice.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ElbeTor.FensaNor.API;
using ElbeTor.FensaNor.API.Args;
using ElbeTor.FensaNor.Data;
using ElbeTor.AllaRo.UI.Common;
using ElbeTor.AllaRo.UI.Common.MVVM;
using ElbeTor.AllaRo.UI.Common.ValidationRules;
using Microsoft.Win32;
using Timer = System.Timers.Timer;

namespace ElbeTor.FensaNor.UI
{
    /// <summary>
    /// Validation messages from the indexer appear only after the matching changed flag is set, so
    /// a fresh empty form opens without error marks.
    /// </summary>
    internal class FensaNorWindowViewModel : PropertyChangedClass, IDataErrorInfo
    {
        /// <summary>
        /// The order matters here. The collection handler is attached before LoadForm because
        /// restored attachments pass through it to get ids and update CanAttachFile. FeedbackType
        /// is set before LoadForm because the restore step checks the dialog's own type before
        /// replacing it.
        /// </summary>
        public FensaNorWindowViewModel(Window fensaNorWindow, FeedbackTypes feedbackType = FeedbackTypes.Feedback, string exception = "")
        {
            _parentWindow = fensaNorWindow;
            // Fallback dispatcher used to close the window and show message boxes when
            // Application.Current is null.
            CurrentDispatcherWindow = _parentWindow.Dispatcher;

            // Only this instance sends and cancels, so completions arrive through this handler.
            feedbackFrameworkGlobal.SendReportCompleted += FeedbackFrameworkOnSendReportCompleted;
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                // Closing the application's main window cancels any send in progress. This covers
                // a dialog that was hidden by sending in the background. The hook is removed when
                // this dialog closes, so the main window does not keep every closed dialog's model.
                Window mainWindow = Application.Current.MainWindow;
                CancelEventHandler cancelSending = (sender, args) => feedbackFrameworkGlobal.CancelSendingFeedback();
                mainWindow.Closing += cancelSending;
                _parentWindow.Closed += (sender, args) => mainWindow.Closing -= cancelSending;
            }

            // System.Timers.Timer repeats by default, so stopping it inside the handler makes the
            // send-in-background prompt fire once per send.
            timer.Elapsed += (sender, args) =>
                {
                    timer.Stop();
                    ShowSendInBackGround = true;
                };

            // Gives each added file a new GUID string as its FileId, which DeleteAttachedFile uses
            // to find it. The handler also recomputes CanAttachFile on every change, including
            // removals.
            _attachedFiles.CollectionChanged += (sender, args) =>
                {
                    if (args.Action == NotifyCollectionChangedAction.Add)
                    {
                        if (args.NewItems.Count == 0)
                        {
                            return;
                        }

                        // ObservableCollection.Add raises one event per item, so the first new
                        // item is the one just added.
                        var attachedFile = args.NewItems[0] as AttachedFile;
                        if (attachedFile != null) attachedFile.FileId = Guid.NewGuid().ToString();
                    }

                    // More than four files means the fifth has just been added, so the attach
                    // command is disabled at five. Removing a file reopens it unless a send is
                    // running. IsSending applies the same limit as Count < 5.
                    if (_attachedFiles.Count > 4 || _isSending)
                    {
                        CanAttachFile = false;
                    }
                    else
                    {
                        CanAttachFile = true;
                    }
                };

            // The setter also fills the button text and window texts for this type.
            FeedbackType = feedbackType;
            LoadForm();

            var feedbackFramework = new FeedbackFramework();

            // A separate framework instance is used for loading. These three values are loaded
            // once and only displayed; SendReport is not given them here.
            Preferences = feedbackFramework.LoadPreferences();
            Logs = feedbackFramework.LoadLogs();
            SystemInfo = feedbackFramework.LoadSystemInfo();
            // Passed unchanged to SendReport as the exception text.
            ExceptionText = exception;

            // Each command runs the matching private method with the view's command parameter.
            SendFeedbackCommand = new DelegateCommand(SendFeedback);
            ShowInfoPopupCommand = new DelegateCommand(ShowInfoPopup);
            AttachFileCommand = new DelegateCommand(AttachFile);
            DeleteAttachedFileCommand = new DelegateCommand(DeleteAttachedFile);
            CloseInfoPopupCommand = new DelegateCommand(CloseInfoPopup);
            FeedbackTextPastedCommand = new DelegateCommand(FeedbackTextPasted);
            SaveFormCommand = new DelegateCommand(SaveForm);
            SendInBackgroundCommand = new DelegateCommand(SendInBackground);
            ContentRenderedCommand = new DelegateCommand(ContentRendered);
            UserNameLostFocusCommand = new DelegateCommand(UserNameLostFocus);
            UserEmailLostFocusCommand = new DelegateCommand(UserEmailLostFocus);
            FeedbackTextLostFocusCommand = new DelegateCommand(FeedbackTextLostFocus);
        }

        #region Properties
        /// <summary>
        /// Sets two groups of texts by type. Example: BugReport gets the send-report button text
        /// but the feedback window, title, description and placeholder. A value not named in a
        /// switch leaves that group's texts as they were.
        /// </summary>
        public FeedbackTypes FeedbackType
        {
            get { return _feedbackType; }

            set
            {
                _feedbackType = value;
                OnPropertyChanged("FeedbackType");

                switch (value)
                {
                    case FeedbackTypes.Feedback:
                        SendReportText = Localization.Texts.Current.ButtonTitle_SendFeedback;
                        break;
                    case FeedbackTypes.BugReport:
                    case FeedbackTypes.CrashReport:
                    case FeedbackTypes.Exception:
                        SendReportText = Localization.Texts.Current.ButtonTitle_SendReport;
                        break;
                    case FeedbackTypes.SupportRequest:
                        SendReportText = Localization.Texts.Current.ButtonTitle_SendRequest;
                        break;
                }

                switch (value)
                {
                    case FeedbackTypes.Feedback:
                    case FeedbackTypes.BugReport:
                    case FeedbackTypes.SupportRequest:
                        WindowsTitle = Localization.Texts.Current.WindowTitleStringValue_Feedback;
                        FormTitle = Localization.Texts.Current.TextViewStringValue_FeedbackForm;
                        FormDescription = Localization.Texts.Current.TextFieldStringValue_FeedbackDescription;
                        TextPlaceholder = Localization.Texts.Current.TextViewPlaceholderString_Feedback;
                        break;
                    case FeedbackTypes.CrashReport:
                    case FeedbackTypes.Exception:
                        WindowsTitle = Localization.Texts.Current.WindowTitleStringValue_CrashReport;
                        FormTitle = Localization.Texts.Current.TextViewStringValue_CrashReportForm;
                        FormDescription = Localization.Texts.Current.TextFieldStringValue_CrashReportDescription;
                        TextPlaceholder = Localization.Texts.Current.TextViewPlaceholderString_CrashReport;
                        break;
                }
            }
        }

        /// <summary>
        /// Sent only for the Feedback type; SendFeedback passes 0 for every other type. It is still
        /// saved with a restored description.
        /// </summary>
        public int RatingLevel
        {
            get { return _ratingLevel; }

            set
            {
                _ratingLevel = value;
                OnPropertyChanged("RatingLevel");
            }
        }

        /// <summary>
        /// Setting the name marks it changed, so the indexer starts reporting an empty name. WPF is
        /// then asked to requery command states.
        /// </summary>
        public string UserName
        {
            get { return _userName; }

            set
            {
                _userName = value;
                OnPropertyChanged("UserName");
                userNameChanged = true;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Unlike the other two fields, this setter does not mark the email as changed. Email
        /// errors therefore appear only after the field loses focus or a send is attempted.
        /// </summary>
        public string UserEmail
        {
            get { return _userEmail; }

            set
            {
                _userEmail = value;
                OnPropertyChanged("UserEmail");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Any assignment marks the text as changed, including the restore in LoadForm and the
        /// paste handler.
        /// </summary>
        public string FeedbackText
        {
            get { return _feedbackText; }

            set
            {
                _feedbackText = value;
                OnPropertyChanged("FeedbackText");
                feedbackTextChanged = true;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public string SendReportText
        {
            get { return _sendReportText; }

            set
            {
                _sendReportText = value;
                OnPropertyChanged("SendReportText");
            }
        }

        public string WindowsTitle
        {
            set
            {
                _windowsTitle = value;
                OnPropertyChanged("WindowsTitle");
            }

            get { return _windowsTitle; }
        }

        public string FormTitle
        {
            set
            {
                _formTitle = value;
                OnPropertyChanged("FormTitle");
            }

            get { return _formTitle; }
        }

        public string FormDescription
        {
            set
            {
                _formDescription = value;
                OnPropertyChanged("FormDescription");
            }

            get { return _formDescription; }
        }

        public string TextPlaceholder
        {
            set
            {
                _textPlaceholder = value;
                OnPropertyChanged("TextPlaceholder");
            }

            get { return _textPlaceholder; }
        }

        /// <summary>
        /// Opened by ShowInfoPopup and closed by CloseInfoPopup.
        /// </summary>
        public bool IsPopupOpened
        {
            set
            {
                _isPopupOpened = value;
                OnPropertyChanged("IsPopupOpened");
            }

            get { return _isPopupOpened; }
        }

        /// <summary>
        /// Starts true. It is passed to SendReport and stored by SaveFormDetailed.
        /// </summary>
        public bool SendAnonymousInfo
        {
            get { return _sendAnonymousInfo; }

            set
            {
                _sendAnonymousInfo = value;
                OnPropertyChanged("SendAnonymousInfo");
            }
        }

        /// <summary>
        /// Kept up to date by the collection handler and by IsSending.
        /// </summary>
        public bool CanAttachFile
        {
            get { return _canAttachFile; }

            set
            {
                _canAttachFile = value;
                OnPropertyChanged("CanAttachFile");
            }
        }

        /// <summary>
        /// Replacing the collection does not move the constructor's CollectionChanged handler to
        /// the new one.
        /// </summary>
        public ObservableCollection<AttachedFile> AttachedFiles
        {
            get { return _attachedFiles; }

            set
            {
                _attachedFiles = value;
                OnPropertyChanged("AttachedFiles");
            }
        }

        /// <summary>
        /// Loaded once in the constructor; shown to the user only.
        /// </summary>
        public string SystemInfo
        {
            get { return _systemInfo; }

            set
            {
                _systemInfo = value;
                OnPropertyChanged("SystemInfo");
            }
        }

        public string Logs
        {
            get { return _logs; }

            set
            {
                _logs = value;
                OnPropertyChanged("Logs");
            }
        }

        public string Preferences
        {
            get { return _preferences; }

            set
            {
                _preferences = value;
                OnPropertyChanged("Preferences");
            }
        }

        public string ExceptionText
        {
            get { return _exceptionText; }

            set
            {
                _exceptionText = value;
                OnPropertyChanged("ExceptionText");
            }
        }

        /// <summary>
        /// Starting a send blocks attaching. Ending one reopens it only below five files. Example:
        /// with 3 files, 3 &lt; 5 gives true; with 5 it stays false.
        /// </summary>
        public bool IsSending
        {
            get
            {
                return _isSending;
            }

            set
            {
                _isSending = value;
                OnPropertyChanged("IsSending");

                if (value)
                {
                    CanAttachFile = false;
                }
                else
                {
                    CanAttachFile = AttachedFiles.Count < 5;
                }
            }
        }

        /// <summary>
        /// Reset to false at each send and set to true by the timer five seconds later.
        /// </summary>
        public bool ShowSendInBackGround
        {
            get
            {
                return _showSendInBackGround;
            }

            set
            {
                _showSendInBackGround = value;
                OnPropertyChanged("ShowSendInBackGround");
            }
        }

        /// <summary>
        /// Set by LoadForm to pick the first control to focus; the view is expected to read these
        /// flags.
        /// </summary>
        public bool ShouldFocusUserName
        {
            get
            {
                return _shouldFocusUserName;
            }

            set
            {
                _shouldFocusUserName = value;
                OnPropertyChanged("ShouldFocusUserName");
            }
        }

        public bool ShouldFocusUserEmail
        {
            get
            {
                return _shouldFocusUserEmail;
            }

            set
            {
                _shouldFocusUserEmail = value;
                OnPropertyChanged("ShouldFocusUserEmail");
            }
        }

        /// <summary>
        /// LoadForm sets this flag or ShouldFocusSendButton, never both.
        /// </summary>
        public bool ShouldFocusFeedbackText
        {
            get
            {
                return _shouldFocusFeedbackText;
            }

            set
            {
                _shouldFocusFeedbackText = value;
                OnPropertyChanged("ShouldFocusFeedbackText");
            }
        }

        public bool ShouldFocusSendButton
        {
            get
            {
                return _shouldFocusSendButton;
            }

            set
            {
                _shouldFocusSendButton = value;
                OnPropertyChanged("ShouldFocusSendButton");
            }
        }

        /// <summary>
        /// Assigned once in the constructor.
        /// </summary>
        public ICommand SendFeedbackCommand { get; set; }
        public ICommand ShowInfoPopupCommand { get; set; }
        public ICommand AttachFileCommand { get; set; }
        public ICommand DeleteAttachedFileCommand { get; set; }
        public ICommand CloseInfoPopupCommand { get; set; }
        public ICommand FeedbackTextPastedCommand { get; set; }
        public ICommand SaveFormCommand { get; set; }
        public ICommand SendInBackgroundCommand { get; set; }
        public ICommand ContentRenderedCommand { get; set; }
        public ICommand UserNameLostFocusCommand { get; set; }
        public ICommand UserEmailLostFocusCommand { get; set; }
        public ICommand FeedbackTextLostFocusCommand { get; set; }
        #endregion

        #region Private Properties
        /// <summary>
        /// Interval of 5000 ms. Started by SendFeedback and stopped by its own Elapsed handler or
        /// by a failed completion.
        /// </summary>
        private readonly Timer timer = new Timer(TIME_TO_SHOW_SEND_IN_BACKGROUND);
        /// <summary>
        /// Replaced in the constructor by the dialog window's dispatcher.
        /// </summary>
        Dispatcher CurrentDispatcherWindow = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// Set by ContentRendered and awaited by the restore-notice task in LoadForm, so the notice
        /// waits until the window has rendered.
        /// </summary>
        readonly AutoResetEvent _contentRendered = new AutoResetEvent(false);

        /// <summary>
        /// The limit includes the bound: a file of exactly 5242880 bytes (5 × 1024 × 1024) is
        /// accepted, and one byte more is refused.
        /// </summary>
        private const long MAX_FILE_SIZE = 5242880; // 5MB
        private const long TIME_TO_SHOW_SEND_IN_BACKGROUND = 5000; // 5s

        private Window _parentWindow;
        /// <summary>
        /// The single instance that sends, cancels and raises SendReportCompleted. Loading and
        /// saving use short-lived instances.
        /// </summary>
        private FeedbackFramework feedbackFrameworkGlobal = new FeedbackFramework();

        /// <summary>
        /// Set by SendInBackground and never cleared. A failure then saves the form quietly instead
        /// of asking the user.
        /// </summary>
        private bool _isInBackground;
        /// <summary>
        /// Guards SaveFormDetailed, so only the first save in this instance is written.
        /// </summary>
        private bool _isSaved;
        /// <summary>
        /// Set by SaveForm when it cancels a running send, so the failure that follows shows no
        /// retry dialog.
        /// </summary>
        private bool _wasCanceled;

        private FeedbackTypes _feedbackType;
        private int _ratingLevel;
        private string _userName = string.Empty;
        private string _userEmail = string.Empty;
        private string _feedbackText = string.Empty;
        private string _sendReportText;
        private bool _sendAnonymousInfo = true;

        /// <summary>
        /// These flags gate the indexer's messages. They are set by editing, by losing focus or by
        /// a blocked send.
        /// </summary>
        protected bool userNameChanged;
        protected bool userEmailChanged;
        protected bool feedbackTextChanged;

        private string _windowsTitle;
        private string _formTitle;
        private string _formDescription;
        private string _textPlaceholder;

        private bool _canAttachFile = true;
        private bool _isPopupOpened;
        private string _systemInfo;
        private string _logs;
        private string _preferences;
        private string _exceptionText;

        private ObservableCollection<AttachedFile> _attachedFiles = new ObservableCollection<AttachedFile>();
        private bool _isSending;
        private bool _showSendInBackGround;
        private bool _shouldFocusUserName;
        private bool _shouldFocusUserEmail;
        private bool _shouldFocusFeedbackText;
        private bool _shouldFocusSendButton;
        #endregion

        #region Methods
        /// <summary>
        /// Blocked input is made visible first. The missing-file and size checks may stop or change
        /// the send. The send then starts, and its result comes back through
        /// FeedbackFrameworkOnSendReportCompleted.
        /// </summary>
        private void SendFeedback(object arg)
        {
            if (!CanSendFeedback(arg))
            {
                // Assigning each field an empty value and then its old value raises
                // PropertyChanged twice. That sets the changed flags, so all three validation
                // messages show together. The email flag is set by hand because its setter does
                // not set it.
                var tmp = UserName;
                UserName = string.Empty;
                UserName = tmp;
                tmp = UserEmail;
                userEmailChanged = true;
                UserEmail = string.Empty;
                UserEmail = tmp;
                tmp = FeedbackText;
                FeedbackText = string.Empty;
                FeedbackText = tmp;

                return;
            }

            // Only the plain Feedback type carries a star rating. Every other type sends 0.
            var rating = 0;

            if (FeedbackType == FeedbackTypes.Feedback)
            {
                rating = RatingLevel;
            }

            // Runs before the size check because FileInfo.Length throws for a missing file. The
            // message names only the first missing file.
            if (AttachedFiles.Any(af => !File.Exists(af.FilePath)))
            {
                var fileName = Path.GetFileName(AttachedFiles.First(af => !File.Exists(af.FilePath)).FilePath);

                var mw = new DMMessageBox(string.Format(Localization.Texts.Current.Error_FileIssue_Deleted, fileName), "",
                                          MessageBoxButton.YesNo, MessageBoxImage.Warning)
                             {
                                 YesButtonText = Localization.Texts.Current.ButtonTitle_Stop,
                                 NoButtonText = Localization.Texts.Current.ButtonTitle_Continue
                             };
                mw.ShowDialog();

                // Yes is labelled Stop and cancels the send. No (Continue) drops every missing
                // file and sends the rest.
                if (mw.Result == MessageBoxResult.Yes)
                {
                    return;
                }

                // ToList takes the ids first, because removing items from an ObservableCollection
                // while enumerating it throws.
                foreach (var attachedFilesId in AttachedFiles.Where(af => !File.Exists(af.FilePath)).Select(af => af.FileId).ToList())
                {
                    DeleteAttachedFile(attachedFilesId);
                }
            }

            // Checked again at send time because a file can grow after it is attached. Files
            // restored by LoadForm never passed AttachFile's check.
            if (AttachedFiles.Any(af => new FileInfo(af.FilePath).Length > MAX_FILE_SIZE))
            {
                var fileName = Path.GetFileName(AttachedFiles.First(af => new FileInfo(af.FilePath).Length > MAX_FILE_SIZE).FilePath);

                var mw = new DMMessageBox(string.Format(Localization.Texts.Current.Error_FileIssue_Large, fileName), "",
                                          MessageBoxButton.OK, MessageBoxImage.Warning)
                             {
                                 YesButtonText = Localization.Texts.Current.ButtonTitle_Stop
                             };
                mw.ShowDialog();

                // Nothing is sent, so the user can remove the large file and try again.
                return;
            }

            // Paths are copied before sending so later list changes don't affect this send.
            var attachedFiles = AttachedFiles.Select(f => f.FilePath).ToList();
            // The prompt is hidden and attaching is blocked before the timer starts. The prompt
            // then appears only for a send still running five seconds later.
            ShowSendInBackGround = false;
            IsSending = true;
            timer.Start();
            feedbackFrameworkGlobal.SendReport(UserName, UserEmail, FeedbackText, ExceptionText, (int)FeedbackType, rating, attachedFiles, SendAnonymousInfo);

        }

        /// <summary>
        /// On success the form is saved as successful (name, email and the anonymous-info flag
        /// only) and the window closes. On failure there are three paths. A background send saves
        /// the full form as unsuccessful and closes. A cancelled send stops here. Otherwise the
        /// user picks retry, discard or save.
        /// </summary>
        private void FeedbackFrameworkOnSendReportCompleted(object sender, SendFeedbackCompletedEventArgs sendFeedbackCompletedEventArgs)
        {
            if (sendFeedbackCompletedEventArgs.Successful)
            {
                Trace.TraceInformation("Send Feedback successful");

                SaveFormDetailed(true);
                // Drops the window that SendInBackground registered with the controller, since
                // this send has finished.
                FensaNorWindowController.CurrentWindow = null;

                if (Application.Current != null)
                {
                    // Invoke runs the close on the UI thread and waits for it to finish.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                                                         {
                                                                             _parentWindow.Close();
                                                                         }));
                }
                else
                {
                    CurrentDispatcherWindow.Invoke(new Action(() =>
                                                                  {
                                                                      _parentWindow.Close();
                                                                  }));
                }

                return;
            }

            Trace.TraceError("Send Feedback error");
            // Keeps the send-in-background prompt from appearing after the send has already
            // failed.
            timer.Stop();

            if (!_isInBackground)
            {
                IsSending = false;

                // SaveForm has already saved with fromClose before cancelling, so this call stops
                // at the _isSaved guard.
                if (_wasCanceled)
                {
                    Trace.TraceInformation("Send Feedback canceled");
                    SaveFormDetailed(false);
                    return;
                }

                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke
                        (new Action(() =>
                            {
                                var mw = new DMMessageBox(Localization.Texts.Current.Error_Internet, "",
                                                    MessageBoxButton.YesNoCancel, MessageBoxImage.Warning)
                                {
                                    YesButtonText = Localization.Texts.Current.ButtonTitle_TryAgain,
                                    NoButtonText = Localization.Texts.Current.ButtonTitle_DiscardAndClose,
                                    CancelButtonText = Localization.Texts.Current.ButtonTitle_SaveAndClose
                                };
                                mw.ShowDialog();

                                // Yes runs SendFeedback again, with all its checks. No discards
                                // the text: a successful, non-close save drops the description.
                                // Cancel saves with fromClose, which keeps the description,
                                // rating, type and files for the next LoadForm.
                                switch (mw.Result)
                                {
                                    case MessageBoxResult.Yes:
                                        SendFeedback(null);
                                        break;
                                    case MessageBoxResult.No:
                                        SaveFormDetailed(true);
                                        _parentWindow.Close();

                                        break;
                                    case MessageBoxResult.Cancel:
                                        SaveFormDetailed(true, true);
                                        _parentWindow.Close();
                                        break;
                                }
                            }));
                }
                else
                {
                    CurrentDispatcherWindow.Invoke
                        (new Action(() =>
                        {
                        var mw = new DMMessageBox(Localization.Texts.Current.Error_Internet, "",
                                            MessageBoxButton.YesNoCancel, MessageBoxImage.Warning)
                        {
                            YesButtonText = Localization.Texts.Current.ButtonTitle_TryAgain,
                            NoButtonText = Localization.Texts.Current.ButtonTitle_DiscardAndClose,
                            CancelButtonText = Localization.Texts.Current.ButtonTitle_SaveAndClose
                        };
                        mw.ShowDialog();

                        switch (mw.Result)
                        {
                            case MessageBoxResult.Yes:
                                SendFeedback(null);
                                break;
                            case MessageBoxResult.No:
                                SaveFormDetailed(true);
                                _parentWindow.Close();

                                break;
                            case MessageBoxResult.Cancel:
                                SaveFormDetailed(true, true);
                                _parentWindow.Close();
                                break;
                        }
                        }));
                }
            }
            else
            {
                // Saving as unsuccessful keeps the description. The next dialog then restores it
                // and shows the restore notice.
                Trace.TraceInformation("Send Feedback error in background");
                SaveFormDetailed(false);
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                                                         {
                                                                             _parentWindow.Close();
                                                                         }));
                }
                else
                {
                    // The hidden window is closed here, at the end of the background send.
                    CurrentDispatcherWindow.Invoke(new Action(() =>
                                                                  {
                                                                      _parentWindow.Close();
                                                                  }));
                }
            }
        }

        /// <summary>
        /// Crash and exception reports may be sent with empty fields. Other types need a name, an
        /// email, some text and an email that passes EmailValidationRule, checked with a null
        /// culture.
        /// </summary>
        private bool CanSendFeedback(object arg)
        {
            if (FeedbackType == FeedbackTypes.CrashReport || FeedbackType == FeedbackTypes.Exception)
            {
                return true;
            }

            var emailValidationRule = new EmailValidationRule();
            var emailValidation = emailValidationRule.Validate(UserEmail, null);

            return !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(UserEmail) && !string.IsNullOrEmpty(FeedbackText) && emailValidation.IsValid;
        }

        private void ShowInfoPopup(object arg)
        {
            IsPopupOpened = true;
        }

        private void CloseInfoPopup(object arg)
        {
            IsPopupOpened = false;
        }

        /// <summary>
        /// Only one file is picked at a time. A path that is already attached is skipped without a
        /// message. A file over the limit shows a warning. An accepted file passes through the
        /// collection handler, which gives it an id and may disable further attaching.
        /// </summary>
        private void AttachFile(object arg)
        {
            var ofd = new OpenFileDialog
                          {
                              CheckFileExists = true,
                              Multiselect = false,
                              RestoreDirectory = true,
                          };
            var success = ofd.ShowDialog();

            // ShowDialog returns a nullable bool, which is null or false when the dialog is
            // cancelled.
            if (success != null && (bool)success)
            {
                var fileInfo = new FileInfo(ofd.FileName);
                var fileName = Path.GetFileName(ofd.FileName);

                // Example: a 6,000,000-byte file fails the first test (over 5,242,880) and falls
                // to the warning branch.
                if (fileInfo.Length <= MAX_FILE_SIZE && AttachedFiles.All(af => af.FilePath != ofd.FileName))
                {
                    AttachedFiles.Add(new AttachedFile { FileName = fileName, FilePath = ofd.FileName });
                }
                else if (fileInfo.Length > MAX_FILE_SIZE)
                {
                    var mw = new DMMessageBox(string.Format(Localization.Texts.Current.Error_FileIssue_Large, fileName), "",
                                              MessageBoxButton.OK, MessageBoxImage.Warning)
                                 {
                                     YesButtonText = Localization.Texts.Current.ButtonTitle_OK
                                 };
                    mw.ShowDialog();
                }
            }
        }

        /// <summary>
        /// The command parameter is the FileId given by the collection handler. A null or unknown
        /// id does nothing. A removal reopens attaching through the collection handler.
        /// </summary>
        private void DeleteAttachedFile(object fileId)
        {
            if (fileId == null)
            {
                return;
            }

            string id = fileId.ToString();

            var toRemove = AttachedFiles.FirstOrDefault(af => af.FileId == id);
            if (toRemove != null)
            {
                AttachedFiles.Remove(toRemove);
            }
        }

        private void FeedbackTextPasted(object pastedText)
        {
            // Pasted text is appended at the end, not at the caret. A null parameter concatenates
            // as an empty string.
            var text = FeedbackText + pastedText;
            // Example: 9,990 existing characters plus 20 pasted make 10,010, which is cut to the
            // first 10,000.
            if (text.Length > 10000)
            {
                text = text.Substring(0, 10000);
            }

            FeedbackText = text;
        }

        /// <summary>
        /// Saves the form, including the description, as if the dialog was closed. If a send is
        /// running it is cancelled first.
        /// </summary>
        private void SaveForm(object arg)
        {
            if (_isSending)
            {
                // Set before the cancel call, so the failure reported for the cancelled send
                // already finds it.
                _wasCanceled = true;
                feedbackFrameworkGlobal.CancelSendingFeedback();
            }

            // Runs before any cancelled-send failure arrives. That failure's own save then stops
            // at the guard.
            SaveFormDetailed(true, true);

        }

        /// <summary>
        /// Builds the stored form from the current fields. Only the first call per instance writes;
        /// later calls return at the guard.
        /// </summary>
        private void SaveFormDetailed(bool successful, bool fromClose = false)
        {
            if (_isSaved)
            {
                return;
            }

            var feedbackFormData = new FeedbackFormData();
            feedbackFormData.UserName = UserName;
            feedbackFormData.UserEmail = UserEmail;
            feedbackFormData.IsSuccessful = successful;
            // Example: a successful, non-close save with the box unticked stores true. An
            // unsuccessful or close save stores the user's choice.
            feedbackFormData.SendAnonymousInfo = (successful && !fromClose) || SendAnonymousInfo;
            feedbackFormData.IsFromClose = fromClose;

            // Description, rating, type and file paths are stored only when the result is a
            // failure or a close and there is text. With empty text, attachments are not stored
            // either.
            if ((!successful || fromClose) && !string.IsNullOrEmpty(FeedbackText))
            {
                feedbackFormData.Description = FeedbackText;
                feedbackFormData.Rating = RatingLevel;
                feedbackFormData.FeedbackType = (int)FeedbackType;
                feedbackFormData.AttachedFiles = AttachedFiles.Select(af => af.FilePath).ToList();
            }

            var feedbackFramework = new FeedbackFramework();
            feedbackFramework.SaveForm(feedbackFormData);
            _isSaved = true;
        }

        /// <summary>
        /// Lets the waiting restore task in LoadForm continue.
        /// </summary>
        private void ContentRendered(object arg)
        {
            _contentRendered.Set();
        }

        /// <summary>
        /// Restores a stored form. A null form focuses the name field. An empty name or email gets
        /// focus, in that order. A failed or closed save restores the description, rating, type and
        /// files. A failed save also shows a notice once the window has rendered.
        /// </summary>
        private void LoadForm()
        {
            // Ensures only the first empty field among name and email asks for focus.
            bool focusSet = false;

            var feedbackFramework = new FeedbackFramework();
            FeedbackFormData feedbackFormData = feedbackFramework.LoadForm();

            if (feedbackFormData == null)
            {
                ShouldFocusUserName = true;
                return;
            }

            // Restoring through the setters marks the fields changed, so validation is active for
            // restored values.
            if (!string.IsNullOrEmpty(feedbackFormData.UserName))
            {
                UserName = feedbackFormData.UserName;
            }
            else if (!focusSet)
            {
                ShouldFocusUserName = true;
                focusSet = true;
            }

            if (!string.IsNullOrEmpty(feedbackFormData.UserEmail))
            {
                UserEmail = feedbackFormData.UserEmail;
            }
            else if (!focusSet)
            {
                ShouldFocusUserEmail = true;
                focusSet = true;
            }

            SendAnonymousInfo = feedbackFormData.SendAnonymousInfo;


            if (!feedbackFormData.IsSuccessful || feedbackFormData.IsFromClose)
            {
                if (!feedbackFormData.IsSuccessful)
                {
                    Trace.TraceInformation("Send Feedback restore after error");

                    // The task runs on a thread-pool thread. It blocks there until ContentRendered
                    // fires and then shows the notice on a dispatcher, so the message box appears
                    // over a visible window.
                    var tf = new TaskFactory();
                    tf.StartNew(() =>
                                    {
                                        _contentRendered.WaitOne();
                                        if (Application.Current != null)
                                        {
                                            Application.Current.Dispatcher.Invoke
                                                (new Action(() =>
                                                    {
                                                        var mw = new DMMessageBox(Localization.Texts.Current.Error_Restored, "",
                                                                    MessageBoxButton.OK, MessageBoxImage.Information)
                                                        {
                                                            YesButtonText = Localization.Texts.Current.ButtonTitle_OK
                                                        };
                                                        mw.ShowDialog();
                                                    }));
                                        }
                                        else
                                        {
                                            CurrentDispatcherWindow.Invoke
                                                (new Action(() =>
                                                {
                                                    var mw = new DMMessageBox(Localization.Texts.Current.Error_Restored, "",
                                                                MessageBoxButton.OK, MessageBoxImage.Information)
                                                    {
                                                        YesButtonText = Localization.Texts.Current.ButtonTitle_OK
                                                    };
                                                    mw.ShowDialog();
                                                }));
                                        }
                                    });
                }

                // The description, rating, type and files are restored only together, when a
                // description was stored.
                if (!string.IsNullOrEmpty(feedbackFormData.Description))
                {
                    FeedbackText = feedbackFormData.Description;
                    if (!focusSet)
                    {
                        ShouldFocusFeedbackText = true;
                    }

                    // Rating is restored for every type, though SendFeedback uses it only for
                    // Feedback.
                    RatingLevel = feedbackFormData.Rating;

                    // Crash and exception types are neither restored nor replaced: a crash or
                    // exception dialog keeps the type it was opened with.
                    if (FeedbackType != FeedbackTypes.CrashReport && FeedbackType != FeedbackTypes.Exception
                        && feedbackFormData.FeedbackType != (int)FeedbackTypes.CrashReport && feedbackFormData.FeedbackType != (int)FeedbackTypes.Exception)
                    {
                        FeedbackType = (FeedbackTypes)feedbackFormData.FeedbackType;
                    }

                    if (feedbackFormData.AttachedFiles != null)
                    {
                        // Restored paths are not checked for existence or size here; SendFeedback
                        // checks both before sending.
                        feedbackFormData.AttachedFiles.ForEach(af =>
                        {
                            var fileName = System.IO.Path.GetFileName(af);
                            AttachedFiles.Add(new AttachedFile { FileName = fileName, FilePath = af });
                        });
                    }
                }

                // The send button gets focus when the description field didn't, for example when
                // name and email were both restored but no description was stored.
                if (!ShouldFocusFeedbackText)
                {
                    ShouldFocusSendButton = true;
                }
            }
            else
            {
                // Reached only after a successful, non-close save. The description gets focus when
                // name and email were both filled.
                if (feedbackFormData.IsSuccessful && !focusSet)
                {
                    ShouldFocusFeedbackText = true;
                }
            }
        }

        /// <summary>
        /// Hides rather than closes the window, so the send continues and the completion handler
        /// still closes the window later. The window is registered with the controller meanwhile.
        /// </summary>
        private void SendInBackground(object arg)
        {
            Trace.TraceInformation("Send Feedback send to background");
            _parentWindow.Hide();
            FensaNorWindowController.CurrentWindow = _parentWindow;

            _isInBackground = true;
        }
        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// No object-level error; only per-property messages are reported.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Crash and exception types report no errors. For the others, a message appears only after
        /// its field's changed flag is set. The email message also covers a non-empty address that
        /// fails EmailValidationRule.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (FeedbackType == FeedbackTypes.CrashReport || FeedbackType == FeedbackTypes.Exception)
                {
                    return null;
                }

                if (columnName == "UserName" && userNameChanged)
                {
                    if (String.IsNullOrEmpty(UserName))
                        return "User name is required.";
                }
                if (columnName == "UserEmail" && userEmailChanged)
                {
                    var result = new EmailValidationRule().Validate(UserEmail, null);
                    if (!result.IsValid)
                        return "User email is required.";
                }
                if (columnName == "FeedbackText" && feedbackTextChanged)
                {
                    if (String.IsNullOrEmpty(FeedbackText))
                        return "Feedback is required.";
                }

                return null;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The empty-then-old assignment raises PropertyChanged and sets userNameChanged, so
        /// leaving the field shows its error.
        /// </summary>
        private void UserNameLostFocus(object arg)
        {
            var tmp = UserName;
            UserName = string.Empty;
            UserName = tmp;
        }

        /// <summary>
        /// The email flag is set here because the UserEmail setter does not set it.
        /// </summary>
        private void UserEmailLostFocus(object arg)
        {
            userEmailChanged = true;
            var tmp = UserEmail;
            UserEmail = string.Empty;
            UserEmail = tmp;
        }

        /// <summary>
        /// Same round trip for the text, so leaving an empty description shows its error.
        /// </summary>
        private void FeedbackTextLostFocus(object arg)
        {
            var tmp = FeedbackText;
            FeedbackText = string.Empty;
            FeedbackText = tmp;
        }

        #endregion
    }
}
