/*
 * Runs a WPF feedback form: it collects a name, email, feedback text, rating and at most one
 * attached file, checks them, and passes them to a FeedbackFramework to send. The constructor sets
 * the feedback type, which drives the window and form texts, then prefills fields and focus from
 * command-line form data through FeedbackInit. OnSendFeedbackCommand validates, checks attachments
 * and starts an asynchronous send. FeedbackForm_OnSendFeedbackCompleted then closes the window,
 * shows a retry dialog, or closes quietly, depending on the shared flags sentInBackground and
 * sendingAborted. The IDataErrorInfo indexer reports a field's error only after that field's
 * validating flag is set, so untouched fields show no errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using ElbeTor.FensaNor.API;
using ElbeTor.FensaNor.API.Args;
using ElbeTor.FensaNor.Data;
using ElbeTor.AllaRo.UI.Common;
using ElbeTor.AllaRo.UI.Common.MVVM;
using Timer = System.Timers.Timer;

namespace App
{
    internal partial class FeedbackViewModel : PropertyChangedClass, IDataErrorInfo
    {
        #region Properties

        /// <summary>
        /// Upper limit for each attachment, 5 * 1024 * 1024 = 5,242,880 bytes; a file of exactly
        /// this size is still accepted because the checks use "greater than".
        /// </summary>
        private const long maxFileSize = 5 * 1024 * 1024;              // 5mb 
        private const long maxLogFileSize = 5 * 1000;                  // 5kb

        /// <summary>
        /// Started with a 20 ms interval when a send begins; its handler stops it and shows the
        /// send-in-background option, so that option appears about 20 ms after sending starts.
        /// </summary>
        private Timer loadingTimer = new Timer(20);

        private Window currentWindow;
        /// <summary>
        /// Replaced in the constructor by the window's dispatcher; it is used for UI calls only
        /// when Application.Current is null.
        /// </summary>
        private Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Set once the window has been hidden for a background send; the completion handler then
        /// closes the window instead of showing the failure dialog.
        /// </summary>
        private bool sentInBackground;
        private bool isClosing;
        /// <summary>
        /// Set by OnSaveFormCommand when it cancels a send in progress, so a failed completion
        /// closes the form without showing the retry dialog.
        /// </summary>
        private bool sendingAborted;

        /// <summary>
        /// Signalled by OnContentRenderedCommand; WaitAndShowFormDataWarning blocks on it on a
        /// worker task so its warning appears only after the window content has rendered.
        /// </summary>
        private AutoResetEvent exceptionSendingEvent = new AutoResetEvent(false);

        /// <summary>
        /// The only instance that sends and cancels; its SendFeedbackCompleted event is subscribed
        /// in the constructor. System info, logs and preferences come from a second, separate
        /// instance.
        /// </summary>
        private FeedbackFramework feedbackFramework = new FeedbackFramework();
        private FeedbackTypes feedbackType;
        private int ratingLevel;
        /// <summary>
        /// Each of these three flags gates the error text for its field in the indexer; until a
        /// flag is set, that field reports no error, however empty or malformed it is.
        /// </summary>
        protected bool isUserNameValidating;
        private string userName = String.Empty;
        protected bool isUserEmailValidating;
        private string userEmail = String.Empty;
        protected bool isFeedbackTextValidating;
        private string feedbackText = String.Empty;
        private string sendReportText;
        private string windowsTitle;
        private string formTitle;
        private string formDescription;
        private string textPlaceholder;
        private bool isPopupOpened;
        private bool sendAnonymousInfo = false;
        private bool canAttachFile = true;

        /// <summary>
        /// The constructor subscribes AttachedFiles_CollectionChanged to this instance; that
        /// handler gives new items an Id and keeps CanAttachFile in step with the item count.
        /// </summary>
        private ObservableCollection<FileReference> attachedFiles = new ObservableCollection<FileReference>();
        private string systemInfo;
        private string logs;
        private string preferences;
        private string exceptionText;

        private bool isSending;
        private bool showSendInBackGround = false;

        private bool shouldFocusUserName;
        private bool shouldFocusUserEmail;
        private bool shouldFocusFeedbackText;
        private bool shouldFocusSendButton;

        #endregion //Properties

        /// <summary>
        /// Each command property receives a DelegateCommand in the constructor; the setters raise
        /// no change notification, so the commands are set before any binding reads them.
        /// </summary>
        public ICommand SendFeedbackCommand
        {
            get { return sendFeedbackCommand; }
            set { sendFeedbackCommand = value; }
        }
        public ICommand ShowInfoPopupCommand
        {
            get { return showInfoPopupCommand; }
            set { showInfoPopupCommand = value; }
        }
        public ICommand AttachFileCommand
        {
            get { return attachFileCommand; }
            set { attachFileCommand = value; }
        }

        public ICommand DeleteAttachedFileCommand
        {
            get { return deleteAttachedFileCommand; }
            set { deleteAttachedFileCommand = value; }
        }
        public ICommand CloseInfoPopupCommand
        {
            get { return closeInfoPopupCommand; }
            set { closeInfoPopupCommand = value; }
        }

        public ICommand ActivationCodePastedCommand
        {
            get { return _activationCodePastedCommand; }
            set { _activationCodePastedCommand = value; }
        }

        public ICommand SaveFormCommand
        {
            get { return saveFormCommand; }
            set { saveFormCommand = value; }
        }

        public ICommand SendInBackgroundCommand
        {
            get { return sendInBackgroundCommand; }
            set { sendInBackgroundCommand = value; }
        }

        #region Get Fields [ICommand]

        private ICommand sendFeedbackCommand;
        private ICommand showInfoPopupCommand;
        private ICommand attachFileCommand;
        private ICommand deleteAttachedFileCommand;
        private ICommand closeInfoPopupCommand;
        private ICommand _activationCodePastedCommand;
        private ICommand saveFormCommand;
        private ICommand sendInBackgroundCommand;
        private ICommand _contentRenderedCommand;
        private ICommand _userNameLostFocusCommand;
        private ICommand _userEmailLostFocusCommand;
        private ICommand _feedbackTextLostFocusCommand;

        #endregion

        #region Set Properties
        /// <summary>
        /// Setting the type also picks the window title and the form's heading, description,
        /// placeholder and send-button text from resources.
        /// </summary>
        public FeedbackTypes FeedbackType
        {
            get
            {
                return feedbackType;
            }
            set
            {
                this.feedbackType = value;

                OnPropertyChanged("FeedbackType");

                // FeedbackTypes.Feedback, the constructor default, matches no case here or in the
                // next switch, so it leaves the previous texts in place.
                switch (value)
                {
                    case FeedbackTypes.Report:
                        WindowsTitle = Resources.GetResource("ReportProblem");
                        break;
                    case FeedbackTypes.Comment:
                    case FeedbackTypes.Suggestion:
                    case FeedbackTypes.Show:
                        WindowsTitle = Resources.GetResource("NewFeedback");
                        break;
                    case FeedbackTypes.Rate:
                        WindowsTitle = Resources.GetResource("Rate");
                        break;
                }

                // Report, Show and Rate share the problem wording; Comment and Suggestion share
                // the suggestion wording.
                switch (value)
                {
                    case FeedbackTypes.Report:
                    case FeedbackTypes.Show:
                    case FeedbackTypes.Rate:
                        FormTitle = Resources.GetResource("Problem");
                        FormDescription = Resources.GetResource("LetUsKnowYourIssueFeedback");
                        TextPlaceholder = Resources.GetResource("Issue");
                        SendReportText = Resources.GetResource("SendAReport");
                        break;
                    case FeedbackTypes.Comment:
                    case FeedbackTypes.Suggestion:
                        FormTitle = Resources.GetResource("Suggestion");
                        FormDescription = Resources.GetResource("LetUsKnowYourIdeaFeedback");
                        TextPlaceholder = Resources.GetResource("YourText");
                        SendReportText = Resources.GetResource("SendASuggestion");
                        break;
                }
            }
        }

        public int RatingLevel
        {
            get
            {
                return ratingLevel;
            }
            set
            {
                this.ratingLevel = value;

                OnPropertyChanged("RatingLevel");
            }
        }

        /// <summary>
        /// Any assignment marks the name as validated and asks WPF to re-query the commands'
        /// CanExecute.
        /// </summary>
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                this.userName = value;

                OnPropertyChanged("UserName");

                // From now on the indexer reports an empty or whitespace name as an error.
                isUserNameValidating = true;

                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Unlike the name and text setters, this does not set isUserEmailValidating; email errors
        /// appear only after the email loses focus or a send fails validation.
        /// </summary>
        public string UserEmail
        {
            get
            {
                return userEmail;
            }
            set
            {
                this.userEmail = value;
                OnPropertyChanged("UserEmail");

                CommandManager.InvalidateRequerySuggested();
            }
        }

        public string FeedbackText
        {
            get
            {
                return feedbackText;
            }
            set
            {
                this.feedbackText = value;
                OnPropertyChanged("FeedbackText");

                isFeedbackTextValidating = true;

                CommandManager.InvalidateRequerySuggested();
            }
        }


        public string SendReportText
        {
            get
            {
                return sendReportText;
            }
            set
            {
                this.sendReportText = value;

                OnPropertyChanged("SendReportText");
            }
        }
        public string WindowsTitle
        {
            get
            {
                return windowsTitle;
            }
            set
            {
                this.windowsTitle = value;

                OnPropertyChanged("WindowsTitle");
            }
        }
        public string FormTitle
        {
            get
            {
                return formTitle;
            }
            set
            {
                this.formTitle = value;

                OnPropertyChanged("FormTitle");
            }
        }
        public string FormDescription
        {
            get
            {
                return formDescription;
            }
            set
            {
                this.formDescription = value;

                OnPropertyChanged("FormDescription");
            }
        }
        public string TextPlaceholder
        {
            get
            {
                return textPlaceholder;
            }
            set
            {
                this.textPlaceholder = value;

                OnPropertyChanged("TextPlaceholder");
            }
        }
        public bool IsPopupOpened
        {
            get
            {
                return isPopupOpened;
            }
            set
            {
                this.isPopupOpened = value;

                OnPropertyChanged("IsPopupOpened");
            }
        }

        public bool SendAnonymousInfo
        {
            get
            {
                return sendAnonymousInfo;
            }
            set
            {
                this.sendAnonymousInfo = value;

                OnPropertyChanged("SendAnonymousInfo");
            }
        }
        public bool CanAttachFile
        {
            get
            {
                return canAttachFile;
            }
            set
            {
                this.canAttachFile = value;

                OnPropertyChanged("CanAttachFile");
            }
        }

        public ObservableCollection<FileReference> AttachedFiles
        {
            get
            {
                return attachedFiles;
            }
            set
            {
                this.attachedFiles = value;

                OnPropertyChanged("AttachedFiles");
            }
        }

        public string SystemInfo
        {
            get
            {
                return systemInfo;
            }
            set
            {
                this.systemInfo = value;

                OnPropertyChanged("SystemInfo");
            }
        }
        public string Logs
        {
            get
            {
                return logs;
            }
            set
            {
                this.logs = value;

                OnPropertyChanged("Logs");
            }
        }
        public string Preferences
        {
            get
            {
                return preferences;
            }
            set
            {
                this.preferences = value;

                OnPropertyChanged("Preferences");
            }
        }
        public string ExceptionText
        {
            get
            {
                return exceptionText;
            }
            set
            {
                this.exceptionText = value;

                OnPropertyChanged("ExceptionText");
            }
        }

        /// <summary>
        /// Also drives CanAttachFile: attaching is blocked during a send and afterwards allowed
        /// only while the list is empty.
        /// </summary>
        public bool IsSending
        {
            get
            {
                return isSending;
            }
            set
            {
                this.isSending = value;

                OnPropertyChanged("IsSending");

                if (value)
                {
                    CanAttachFile = false;
                    return;
                }

                // Restores the one-attachment limit after a send ends, e.g. Count 1 gives false,
                // Count 0 gives true.
                CanAttachFile = AttachedFiles.Count < 1;

            }
        }
        public bool ShowSendInBackGround
        {
            get
            {
                return showSendInBackGround;
            }
            set
            {
                this.showSendInBackGround = value;

                OnPropertyChanged("ShowSendInBackGround");
            }
        }

        public bool ShouldFocusUserName
        {
            get
            {
                return shouldFocusUserName;
            }
            set
            {
                this.shouldFocusUserName = value;

                OnPropertyChanged("ShouldFocusUserName");
            }
        }

        public bool ShouldFocusUserEmail
        {
            get
            {
                return shouldFocusUserEmail;
            }

            set
            {
                this.shouldFocusUserEmail = value;

                OnPropertyChanged("ShouldFocusUserEmail");
            }
        }

        public bool ShouldFocusFeedbackText
        {
            get
            {
                return shouldFocusFeedbackText;
            }

            set
            {
                this.shouldFocusFeedbackText = value;

                OnPropertyChanged("ShouldFocusFeedbackText");
            }
        }

        public bool ShouldFocusSendButton
        {
            get
            {
                return shouldFocusSendButton;
            }

            set
            {
                this.shouldFocusSendButton = value;

                OnPropertyChanged("ShouldFocusSendButton");
            }
        }

        public ICommand ContentRenderedCommand
        {
            get { return _contentRenderedCommand; }
            set { _contentRenderedCommand = value; }
        }

        public ICommand UserNameLostFocusCommand
        {
            get { return _userNameLostFocusCommand; }
            set { _userNameLostFocusCommand = value; }
        }

        public ICommand UserEmailLostFocusCommand
        {
            get { return _userEmailLostFocusCommand; }
            set { _userEmailLostFocusCommand = value; }
        }

        public ICommand FeedbackTextLostFocusCommand
        {
            get { return _feedbackTextLostFocusCommand; }
            set { _feedbackTextLostFocusCommand = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the form for one window. The order matters: handlers are attached before
        /// FeedbackInit so files it adds get Ids, and the type is set first so form data can
        /// override it.
        /// </summary>
        public FeedbackViewModel(Window window, FeedbackTypes type = FeedbackTypes.Feedback, string exceptionText = "")
        {
            currentWindow = window;

            // Completion and warning dialogs use this dispatcher when Application.Current is null.
            dispatcher = currentWindow.Dispatcher;

            // SendFeedbackCompleted is not assumed to arrive on the UI thread; the handler
            // marshals every window close and dialog through a dispatcher.
            feedbackFramework.SendFeedbackCompleted += new EventHandler<SendFeedbackCompletedEventArgs>(FeedbackForm_OnSendFeedbackCompleted);

            if (Application.Current != null)
            {
                // Closing the main application window cancels any send still in progress on
                // feedbackFramework.
                Application.Current.MainWindow.Closing += new CancelEventHandler(MainWindow_Closing);
            }

            loadingTimer.Elapsed += new System.Timers.ElapsedEventHandler(loadingTimer_Elapsed);
            AttachedFiles.CollectionChanged += AttachedFiles_CollectionChanged;

            // The type is set before FeedbackInit, which may replace it with the type from
            // command-line form data.
            this.FeedbackType = type;

            FeedbackInit();

            // A separate framework instance supplies the system info, logs and preferences shown
            // on the form; ExceptionText comes from the constructor argument.
            var framework = new FeedbackFramework();

            SystemInfo = framework.SystemInfo;
            Logs = framework.Logs;
            Preferences = framework.Preferences;
            ExceptionText = exceptionText;

            // Binding commands
            SendFeedbackCommand = new DelegateCommand(OnSendFeedbackCommand);
            ShowInfoPopupCommand = new DelegateCommand(OnShowInfoPopupCommand);
            AttachFileCommand = new DelegateCommand(OnAttachFileCommand);
            DeleteAttachedFileCommand = new DelegateCommand(OnDeleteAttachedFileCommand);
            CloseInfoPopupCommand = new DelegateCommand(OnCloseInfoPopupCommand);
            ActivationCodePastedCommand = new DelegateCommand(OnActivationCodePastedCommand);
            SaveFormCommand = new DelegateCommand(OnSaveFormCommand);
            SendInBackgroundCommand = new DelegateCommand(OnSendInBackgroundCommand);
            ContentRenderedCommand = new DelegateCommand(OnContentRenderedCommand);
            UserNameLostFocusCommand = new DelegateCommand(OnUserNameLostFocusCommand);
            UserEmailLostFocusCommand = new DelegateCommand(OnUserEmailLostFocusCommand);
            FeedbackTextLostFocusCommand = new DelegateCommand(OnFeedbackTextLostFocusCommand);
        }
        #endregion //Constructor

        #region Events

        /// <summary>
        /// Decides what happens after a send attempt. Success closes the form and window. Failure
        /// stops the loading timer; for a foreground send it ends the sending state, then either
        /// closes quietly when the user aborted or shows the retry dialog. A failed background send
        /// closes quietly.
        /// </summary>
        void FeedbackForm_OnSendFeedbackCompleted(object sender, SendFeedbackCompletedEventArgs e)
        {
            if (e.Success)
            {
                Trace.TraceInformation("Feedback has been sent.");
                CloseForm(false, true);
                WindowHelper.Release(null);

                if (Application.Current != null)
                {
                    // The window is closed through a dispatcher, preferring the application's,
                    // since this handler may run off the UI thread.
                    Application.Current.Dispatcher.Invoke(new Action(() => currentWindow.Close()));
                    return;
                }

                dispatcher.Invoke(new Action(() => currentWindow.Close()));
                return;
            }

            // From here on the send has failed; stopping the timer keeps the send-in-background
            // option from appearing if the timer has not fired yet.
            Trace.TraceError("Feedback sending failed.");
            loadingTimer.Stop();

            // The window is still visible; IsSending = false unlocks the form before any dialog is
            // shown.
            if (!sentInBackground)
            {
                IsSending = false;

                // Set when OnSaveFormCommand cancelled the send, so the failure is expected and no
                // retry dialog is shown.
                if (sendingAborted)
                {
                    Trace.TraceInformation("Feedback sending has been aborted.");
                    CloseForm(false, false);
                    return;
                }

                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(ShowSendFailedDialog));
                    return;
                }

                dispatcher.Invoke(new Action(ShowSendFailedDialog));
                return;
            }

            // The window is already hidden, so there is no dialog; the form is closed and the
            // window shut.
            Trace.TraceInformation("Feedback sending in background failed.");
            CloseForm(false, false);

            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => currentWindow.Close()));
                return;
            }

            dispatcher.Invoke(new Action(() => currentWindow.Close()));
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            feedbackFramework.Cancel();
        }

        /// <summary>
        /// Fires once per send because it stops its own timer. It runs as a System.Timers callback,
        /// not on the dispatcher thread.
        /// </summary>
        void loadingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            loadingTimer.Stop();
            ShowSendInBackGround = true;
        }

        /// <summary>
        /// Gives the first added item a new GUID Id, then sets CanAttachFile to true only when the
        /// list is empty. Adding one file makes Count 1 and disables attaching; removing it makes
        /// Count 0 and enables it again.
        /// </summary>
        private void AttachedFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems.Count == 0)
                {
                    return;
                }

                // Only the first item of an Add gets an Id; each Add call in this class inserts a
                // single item.
                FileReference newFile = e.NewItems[0] as FileReference;
                if (newFile != null)
                {
                    newFile.Id = Guid.NewGuid().ToString();
                }
            }
            if (attachedFiles.Count > 0)
            {
                CanAttachFile = false;
                return;
            }
            CanAttachFile = true;
        }
        #endregion // Events

        #region Commands
        #region Send Feedback Command
        /// <summary>
        /// Sends the form. It validates the fields, resolves missing attachments, rejects oversized
        /// ones, then starts an asynchronous send whose result arrives in
        /// FeedbackForm_OnSendFeedbackCompleted. ShowSendFailedDialog also calls it for Retry, with
        /// a null parameter.
        /// </summary>
        private void OnSendFeedbackCommand(object parameter)
        {
            int rating;
            List<string> fileNames;

            // Each field is cleared and restored so PropertyChanged is raised and the bindings ask
            // the indexer again for errors. The email flag is set by hand because the UserEmail
            // setter does not set it.
            if (!ValidateForm(parameter))
            {
                string saveText = UserName;
                UserName = String.Empty;
                UserName = saveText;

                saveText = UserEmail;
                isUserEmailValidating = true;
                UserEmail = String.Empty;
                UserEmail = saveText;

                saveText = FeedbackText;
                FeedbackText = String.Empty;
                FeedbackText = saveText;
                return;
            }

            // A rating is sent only for the Rate type; every other type sends 0.
            rating = 0;
            if (FeedbackType == FeedbackTypes.Rate)
            {
                rating = RatingLevel;
            }

            // Some of the attached files don't exist any more
            if (AttachedFiles.Any(af => !File.Exists(af.File)))
            {
                // The warning names only the first missing file. Yes (Retry) abandons this send
                // attempt; any other answer (Continue) removes every missing file and goes on.
                string missingFile = Path.GetFileName(AttachedFiles.First(af => !File.Exists(af.File)).File);
                var errorMessageBox =
                    new DMMessageBox(String.Format(Resources.GetResource("CouldntAttachFilesFormatted"), missingFile),
                            "",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Warning);
                errorMessageBox.PrimaryButtonText = Resources.GetResource("Retry");
                errorMessageBox.SecondaryButtonText = Resources.GetResource("Continue");

                errorMessageBox.ShowDialog();
                if (errorMessageBox.Result == MessageBoxResult.Yes)
                {
                    return;
                }

                // Names are collected into a list first, because deleting while enumerating
                // AttachedFiles would change the collection under the query. Removal is by Name,
                // through OnDeleteAttachedFileCommand.
                foreach (string name in AttachedFiles.Where(af => !File.Exists(af.File)).Select(af => af.Name).ToList())
                {
                    OnDeleteAttachedFileCommand(name);
                }
            }

            // May be some of the attached files is oversized?
            if (AttachedFiles.Any(af => new FileInfo(af.File).Length > maxFileSize))
            {
                // Runs after missing files have been removed, so FileInfo.Length is read only for
                // files that existed a moment ago. Any oversized file stops the send; the user
                // must remove it first.
                string oversizedFile = Path.GetFileName(AttachedFiles.First(af => new FileInfo(af.File).Length > maxFileSize).File);
                var errorMessageBox =
                    new DMMessageBox(String.Format(Resources.GetResource("TooLargefileIsNotSupportedFormatted"), oversizedFile),
                            "",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                errorMessageBox.PrimaryButtonText = Resources.GetResource("Retry");

                errorMessageBox.ShowDialog();
                return;
            }

            // Only the full paths are passed on; the Ids and display names stay in the view model.
            fileNames = AttachedFiles.Select(af => af.File).ToList();

            // Hides the background option until the loading timer shows it again, and IsSending =
            // true locks attaching for the duration of the send.
            ShowSendInBackGround = false;
            IsSending = true;
            loadingTimer.Start();

            // The feedback type is sent as its integer value.
            feedbackFramework.SendFeedback(UserName,
                                    UserEmail,
                                    FeedbackText,
                                    SystemInfo,
                                    (int)FeedbackType,
                                    rating,
                                    fileNames,
                                    ExceptionText);
        }

        /// <summary>
        /// Rate and Show always pass. Other types need a non-blank name, email and text and an
        /// email accepted by EmailValidationRule; e.g. name "A", text "x" and email "a@" passes
        /// only if that rule accepts "a@".
        /// </summary>
        private bool ValidateForm(object parameter)
        {
            if (FeedbackType == FeedbackTypes.Rate || FeedbackType == FeedbackTypes.Show)
            {
                return true;
            }

            // The email rule is evaluated before the blank checks, but its result is used only
            // when all three fields are filled.
            ValidationResult emailResult = new EmailValidationRule().Validate(UserEmail, CultureInfo.CurrentCulture);

            if (!String.IsNullOrWhiteSpace(UserName))
            {
                if (!String.IsNullOrWhiteSpace(UserEmail))
                {
                    if (!String.IsNullOrWhiteSpace(FeedbackText))
                    {
                        return emailResult.IsValid;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Prefills the form from FeedbackFormData built from the command-line arguments and
        /// chooses which control gets focus. focusSet ensures that only the first empty field out
        /// of name and email is flagged for focus.
        /// </summary>
        void FeedbackInit()
        {
            bool focusSet = false;

            FeedbackFormData dat = FeedbackFormData.GetFeedbackFormData(Environment.GetCommandLineArgs());

            // Without form data the name field gets focus and every field keeps its default.
            if (dat == null)
            {
                ShouldFocusUserName = true;
            }
            else
            {
                // Example: name "A" and an empty email leave the name filled, flag the email for
                // focus and set focusSet, so later steps do not flag the send button.
                if (!String.IsNullOrWhiteSpace(dat.UserName))
                {
                    UserName = dat.UserName;
                }
                else if (!focusSet)
                {
                    ShouldFocusUserName = true;
                    focusSet = true;
                }

                if (!String.IsNullOrWhiteSpace(dat.UserEmail))
                {
                    UserEmail = dat.UserEmail;
                }
                else if (!focusSet)
                {
                    ShouldFocusUserEmail = true;
                    focusSet = true;
                }

                SendAnonymousInfo = dat.SendAnonymousInfo;

                // Invalid data is handled here as well, so its feedback text, rating, type and
                // files are still loaded when present, besides the warning.
                if (!dat.IsValid || dat.HasFeedback)
                {
                    if (!dat.IsValid)
                    {
                        Trace.TraceInformation("Feedback form data is not valid.");
                        // Runs on a worker task because it blocks until the content has rendered;
                        // see exceptionSendingEvent.
                        Task.Factory.StartNew(new Action(WaitAndShowFormDataWarning));
                    }

                    if (!String.IsNullOrWhiteSpace(dat.FeedbackText))
                    {
                        FeedbackText = dat.FeedbackText;
                        if (!focusSet)
                        {
                            ShouldFocusSendButton = true;
                        }

                        RatingLevel = dat.RatingLevel;

                        // Values -1 and 0 keep the type given to the constructor; any other value
                        // is cast to FeedbackTypes and replaces it, which also updates the form
                        // texts.
                        if (dat.FeedbackType != -1)
                        {
                            if (dat.FeedbackType != 0)
                            {
                                FeedbackType = (FeedbackTypes)dat.FeedbackType;
                            }
                        }

                        // These files are added without size, existence or duplicate checks;
                        // missing and oversized files are caught later in OnSendFeedbackCommand.
                        if (dat.AttachedFiles != null)
                        {
                            dat.AttachedFiles.ForEach(AddAttachedFile);
                        }
                    }

                    // When the send button was not flagged, the text field is flagged, even if a
                    // name or email field was flagged before.
                    if (!ShouldFocusSendButton)
                    {
                        ShouldFocusFeedbackText = true;
                    }
                }
                else if (dat.IsValid && !focusSet)
                {
                    // Valid data without feedback and with name and email both present puts focus
                    // on the send button.
                    ShouldFocusSendButton = true;
                }
            }
        }

        /// <summary>
        /// Wraps a path in a FileReference whose display Name is the file name; the collection
        /// handler then assigns its Id.
        /// </summary>
        private void AddAttachedFile(string file)
        {
            string name = Path.GetFileName(file);
            FileReference f = new FileReference();
            f.Name = name;
            f.File = file;

            AttachedFiles.Add(f);
        }

        /// <summary>
        /// Waits on the worker task for the content-rendered signal, then shows the warning on the
        /// UI thread. AutoResetEvent lets one waiter through per Set.
        /// </summary>
        private void WaitAndShowFormDataWarning()
        {
            exceptionSendingEvent.WaitOne();

            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(ShowFormDataWarning));
                return;
            }

            dispatcher.Invoke(new Action(ShowFormDataWarning));
        }

        private static void ShowFormDataWarning()
        {
            var warningMessageBox =
                new DMMessageBox(Resources.GetResource("FormDataIsNotValid"),
                        "",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
            warningMessageBox.PrimaryButtonText = Resources.GetResource("OK");

            warningMessageBox.ShowDialog();
        }

        /// <summary>
        /// Offers Retry, Save form or Cancel after a failed foreground send. Retry reruns the whole
        /// send command with its validation; Save form and Cancel both close the window and differ
        /// only in the first argument to CloseForm. Any other result leaves the form open.
        /// </summary>
        private void ShowSendFailedDialog()
        {
            var errorMessageBox =
                new DMMessageBox(Resources.GetResource("SendFeedbackFailed"),
                        "",
                        MessageBoxButton.YesNoCancel,
                        MessageBoxImage.Error);
            errorMessageBox.PrimaryButtonText = Resources.GetResource("Retry");
            errorMessageBox.SecondaryButtonText = Resources.GetResource("SaveForm");
            errorMessageBox.CancelButtonText = Resources.GetResource("Cancel");

            errorMessageBox.ShowDialog();
            MessageBoxResult result = errorMessageBox.Result;

            switch (result)
            {
                case MessageBoxResult.Yes:
                    OnSendFeedbackCommand(null);
                    break;
                case MessageBoxResult.No:
                    CloseForm(true, false);
                    currentWindow.Close();
                    break;
                case MessageBoxResult.Cancel:
                    CloseForm(false, false);
                    currentWindow.Close();
                    break;
            }
        }

        /// <summary>
        /// Releases WaitAndShowFormDataWarning once the window content has rendered.
        /// </summary>
        void OnContentRenderedCommand(object parameter)
        {
            exceptionSendingEvent.Set();
        }

        #endregion // Send Feedback Command

        #region Show Info Popup Command

        private void OnShowInfoPopupCommand(object parameter)
        {
            IsPopupOpened = true;
        }

        #endregion // Show Info Popup Command

        #region Attach File Command

        /// <summary>
        /// Lets the user pick one existing file. A file within the size limit whose path is not
        /// already attached is added; a duplicate path is ignored without a message; a larger file
        /// shows a warning. A cancelled or closed dialog does nothing.
        /// </summary>
        private void OnAttachFileCommand(object parameter)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;

            bool? result = dlg.ShowDialog();
            if (result.HasValue)
            {
                if (result.Value)
                {
                    FileInfo fi = new FileInfo(dlg.FileName);
                    string name = Path.GetFileName(dlg.FileName);

                    // Since CanAttachFile blocks a second file, this duplicate check matters
                    // mainly when attaching is reached with the same path already in the list.
                    if (fi.Length <= maxFileSize)
                    {
                        if (!AttachedFiles.Any(af => af.File == dlg.FileName))
                        {
                            FileReference f = new FileReference();
                            f.Name = name;
                            f.File = dlg.FileName;

                            AttachedFiles.Add(f);
                            return;
                        }
                    }

                    // Reached also for a duplicate within the limit; this test keeps that case
                    // silent.
                    if (fi.Length > maxFileSize)
                    {
                        var errorMessageBox =
                            new DMMessageBox(String.Format(Resources.GetResource("TooLargefileIsNotSupportedFormatted"), name),
                                    "",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                        errorMessageBox.PrimaryButtonText = Resources.GetResource("OK");

                        errorMessageBox.ShowDialog();
                    }
                }
            }
        }

        #endregion // Attach File Command

        #region Delete Attached File Command

        /// <summary>
        /// Removes the first attachment whose display Name equals the parameter's string value; a
        /// null parameter or an unknown name does nothing.
        /// </summary>
        private void OnDeleteAttachedFileCommand(object parameter)
        {
            if (parameter == null)
                return;

            string file = parameter.ToString();
            var item = AttachedFiles.FirstOrDefault(af => af.Name == file);
            if (item != null)
            {
                AttachedFiles.Remove(item);
            }
        }

        #endregion //Delete Attached File Command

        #region Close Info Popup Command

        private void OnCloseInfoPopupCommand(object parameter)
        {
            IsPopupOpened = false;
        }

        #endregion //Close Info Popup Command

        #region _ Activation Code Pasted Command
        /// <summary>
        /// Appends the pasted text to the current feedback text and keeps at most 28 characters.
        /// Example: 4 existing characters plus a 30-character paste give 34, cut to the first 28.
        /// The parameter must not be null.
        /// </summary>
        private void OnActivationCodePastedCommand(object parameter)
        {
            string pastedText = String.Concat(FeedbackText, parameter.ToString());
            if (pastedText.Length > 28)
            {
                pastedText = pastedText.Substring(0, 28);
            }
            FeedbackText = pastedText;
        }
        #endregion //_ Activation Code Pasted Command

        #region Save Form Command

        /// <summary>
        /// Saves the form instead of sending. When a send is in progress it is marked aborted and
        /// cancelled first, so the failed completion closes quietly instead of offering a retry.
        /// </summary>
        private void OnSaveFormCommand(object parameter)
        {
            if (isSending)
            {
                // Abort Feedback sending
                sendingAborted = true;
                feedbackFramework.Cancel();
            }

            CloseForm(true, false);
        }

        #endregion //Save Form Command

        #region Send In Background Command

        /// <summary>
        /// Hides the window and releases it while the send continues; sentInBackground makes the
        /// completion handler close the window rather than show any dialog.
        /// </summary>
        private void OnSendInBackgroundCommand(object parameter)
        {
            Trace.TraceInformation("Feedback is being sent in background.");
            currentWindow.Hide();
            WindowHelper.Release(currentWindow);
            sentInBackground = true;
        }

        #endregion //Send In Background Command

        /// <summary>
        /// Clearing and restoring the value raises PropertyChanged twice so the binding asks the
        /// indexer again; the setter has already set the name's validating flag.
        /// </summary>
        void OnUserNameLostFocusCommand(object parameter)
        {
            string saveText = UserName;
            UserName = String.Empty;
            UserName = saveText;
        }

        /// <summary>
        /// The email flag is set here because the UserEmail setter never sets it; this is one of
        /// the two places email errors are switched on.
        /// </summary>
        void OnUserEmailLostFocusCommand(object parameter)
        {
            isUserEmailValidating = true;
            string saveText = UserEmail;
            UserEmail = String.Empty;
            UserEmail = saveText;
        }

        void OnFeedbackTextLostFocusCommand(object parameter)
        {
            string saveText = FeedbackText;
            FeedbackText = String.Empty;
            FeedbackText = saveText;
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// The indexer matches no field for an empty column name, so this always returns null and
        /// only per-field errors are reported.
        /// </summary>
        public string Error
        {
            get { return this[String.Empty]; }
        }

        /// <summary>
        /// Returns the error text for one bound property, or null when it is valid or not yet
        /// validated. Rate and Show forms never report errors, matching ValidateForm.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (FeedbackType == FeedbackTypes.Rate || FeedbackType == FeedbackTypes.Show)
                {
                    return null;
                }

                // The name is checked only once its flag is set, so an untouched empty field shows
                // no error.
                if (columnName == "UserName" && isUserNameValidating)
                {
                    if (String.IsNullOrWhiteSpace(UserName))
                    {
                        return Resources.GetResource("UserNameEmpty");
                    }
                }

                if (columnName == "UserEmail" && isUserEmailValidating)
                {
                    if (!new EmailValidationRule().Validate(UserEmail, CultureInfo.CurrentCulture).IsValid)
                    {
                        return Resources.GetResource("UserEmailInvalid");
                    }
                }

                if (columnName == "FeedbackText" && isFeedbackTextValidating)
                {
                    if (String.IsNullOrWhiteSpace(FeedbackText))
                    {
                        return Resources.GetResource("FeedbackTextEmpty");
                    }
                }

                return null;
            }
        }

        #endregion //IDataErrorInfo Members
        #endregion // Commands
    }
}
