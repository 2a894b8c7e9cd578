/*
 * Drives a licensing dialog: the bound view shows the screen matching CurrentState, and the
 * commands move it between welcome, trial, activation, in-progress, success and error screens. Key
 * checks, delegate lookup and settings come from ActivationFramework.Current and AllaRoSettings;
 * activation and trial start call delegates found by DelegateType, and activation runs on a
 * background task whose completion picks the result screen. With trial support the constructor
 * opens on the trial screen, and UpdateTrialPage sets the remaining-time text and button
 * visibility from a (period, passed) pair. After the window closes, the caller reads the
 * NeedToShow methods, and IDataErrorInfo reports field errors only after each field has been
 * edited.
 */
#pragma warning disable 1591
using System;
using System.Windows;
using System.Windows.Input;
using ElbeTor.AllaRo;
using ElbeTor.AllaRo.UI.Common.MVVM;
using ElbeTor.DalriTor.UI.States;
using System.Globalization;
using System.Diagnostics;
using System.Threading.Tasks;
using ElbeTor.DalriTor.API;
using ElbeTor.AllaRo.UI.Common.ValidationRules;
using ElbeTor.DalriTor.UI.Localization;
using System.Windows.Media;
using System.Runtime.InteropServices;

namespace ElbeTor.DalriTor.UI
{
    public class DalriTorWindowViewModel : PropertyChangedClass, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// UpdateTrialPage divides trial figures from the GetTrial delegate by these, so those
        /// figures are treated as seconds.
        /// </summary>
        const int SecondsPerDay = 86400;
        const int SecondsPerHour = 3600;

        Window dalriTorWindow;

        /// <summary>
        /// Set once in the constructor; it decides the first screen and where both cancel commands
        /// go back to.
        /// </summary>
        bool supportTrial;

        /// <summary>
        /// These flags stay false until the matching setter first runs, so the indexer reports no
        /// error on an untouched empty field; nothing resets them.
        /// </summary>
        bool isActivationCodeChanged;
        bool isUserNameChanged;
        bool isEmailChanged;

        #region Commands

        public ICommand WelcomeScreenEnterCodeCommand { get; set; }
        public ICommand WelcomeScreenBuyLicenseCommand { get; set; }
        public ICommand WelcomeScreenCancelCommand { get; set; }
        public ICommand TrialScreenStartTrialCommand { get; set; }
        public ICommand TrialScreenContinueTrialCommand { get; set; }
        public ICommand TrialScreenQuitTrialCommand { get; set; }
        public ICommand ActivationCancelCommand { get; set; }
        public ICommand ActivationActivateCommand { get; set; }
        public ICommand ActivationCodePastedCommand { get; set; }
        public ICommand SuccessQuitCommand { get; set; }
        public ICommand ErrorCancelCommand { get; set; }
        public ICommand ErrorTryAgainCommand { get; set; }

        #endregion

        #region Fields

        ActivationStates currentState;
        /// <summary>
        /// Every screen change in the class goes through this setter, so the view is notified of
        /// each transition.
        /// </summary>
        public ActivationStates CurrentState
        {
            get
            {
                return currentState;
            }
            set
            {
                currentState = value;
                RaisePropertyChanged("CurrentState");
            }
        }

        string activationCode = string.Empty;
        public string ActivationCode
        {
            get
            {
                return activationCode;
            }
            set
            {
                // The raw text is stored as typed; the key is only prepared for the checks below.
                activationCode = value;
                RaisePropertyChanged("ActivationCode");
                isActivationCodeChanged = true;
                var code = ActivationFramework.Current.PrepareKey(ActivationCode);
                if (ActivationFramework.Current.IsKeyValid(code))
                {
                    if (ActivationFramework.Current.IsAdditionalInfoNeeded(code))
                    {
                        // Nothing in the class sets this back to false, so once a key needing
                        // extra info has been seen, the name and email fields stay visible even if
                        // the code is later edited.
                        ShowAdditionalFields = true;
                    }
                    // Makes WPF re-run the can-execute check of ActivationActivateCommand so the
                    // Activate button reflects the new key.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        bool hasActivationCodeErrors;
        public bool HasActivationCodeErrors
        {
            get
            {
                return hasActivationCodeErrors;
            }
            set
            {
                hasActivationCodeErrors = value;
                RaisePropertyChanged("HasActivationCodeErrors");
            }
        }

        bool showAdditionalFields;
        public bool ShowAdditionalFields
        {
            get
            {
                return showAdditionalFields;
            }
            set
            {
                showAdditionalFields = value;
                RaisePropertyChanged("ShowAdditionalFields");
            }
        }

        string userName = string.Empty;
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
                RaisePropertyChanged("UserName");
                isUserNameChanged = true;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        string userEmail = string.Empty;
        public string UserEmail
        {
            get
            {
                return userEmail;
            }
            set
            {
                userEmail = value;
                RaisePropertyChanged("UserEmail");
                isEmailChanged = true;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        bool keepUpToDate;
        public bool KeepUpToDate
        {
            get
            {
                return keepUpToDate;
            }
            set
            {
                keepUpToDate = value;
                RaisePropertyChanged("KeepUpToDate");
            }
        }

        string errorText;
        public string ErrorText
        {
            get
            {
                return errorText;
            }
            set
            {
                errorText = value;
                RaisePropertyChanged("ErrorText");
            }
        }

        bool showStartTrial;
        public bool ShowStartTrial
        {
            get
            {
                return showStartTrial;
            }
            set
            {
                showStartTrial = value;
                RaisePropertyChanged("ShowStartTrial");
            }
        }

        bool showContinueTrial;
        public bool ShowContinueTrial
        {
            get
            {
                return showContinueTrial;
            }
            set
            {
                showContinueTrial = value;
                RaisePropertyChanged("ShowContinueTrial");
            }
        }

        bool showQuitTrial;
        public bool ShowQuitTrial
        {
            get
            {
                return showQuitTrial;
            }
            set
            {
                showQuitTrial = value;
                RaisePropertyChanged("ShowQuitTrial");
            }
        }

        /// <summary>
        /// Raises no change notification; it is read after the window closes by
        /// NeedToShowBuyScreen. It starts true in trial mode and is cleared by a started trial, a
        /// running trial or a successful activation.
        /// </summary>
        bool closeAppTrial;
        public bool CloseAppTrial
        {
            get
            {
                return closeAppTrial;
            }
            set
            {
                closeAppTrial = value;
            }
        }

        int trialPeriod = 0;
        public int TrialPeriod
        {
            get
            {
                return trialPeriod;
            }
            set
            {
                trialPeriod = value;
                RaisePropertyChanged("TrialPeriod");
            }
        }

        int passedTrial = 0;
        public int PassedTrial
        {
            get
            {
                return passedTrial;
            }
            set
            {
                passedTrial = value;
                RaisePropertyChanged("PassedTrial");
            }
        }

        string leftDaysString;
        public string LeftDaysString
        {
            get
            {
                return leftDaysString;
            }
            set
            {
                leftDaysString = value;
                RaisePropertyChanged("LeftDaysString");
            }
        }

        /// <summary>
        /// Starting brush for the trial progress; UpdateTrialPage replaces it once the trial is
        /// over.
        /// </summary>
        Brush progressColor = (Brush) new BrushConverter().ConvertFrom("#FFE7EAED");
        public Brush ProgressColor
        {
            get
            {
                return progressColor;
            }
            set
            {
                progressColor = value;
                RaisePropertyChanged("ProgressColor");
            }
        }


        string urlActivationCode;
        /// <summary>
        /// Activation code handed in by the URL scheme; it is entered as if pasted.
        /// </summary>
        public string UrlActivationCode
        {
            get
            {
                return urlActivationCode;
            }
            set
            {
                urlActivationCode = value;
                // Null or empty values are only stored. Otherwise the screen is switched first,
                // then the paste command runs, which may start activation straight away.
                if (!string.IsNullOrEmpty(value))
                {
                    CurrentState = ActivationStates.ActivationScreen;
                    ActivationCodePastedCommand.Execute(value);
                }
            }
        }

        /// <summary>
        /// Set from the store-link continuation only after Process.Start returned without throwing.
        /// </summary>
        bool storeOpened;

        #endregion

        /// <summary>
        /// The dialog was closed while an activation was running.
        /// </summary>
        public bool NeedToShowActivationPopup()
        {
            return CurrentState == ActivationStates.ActivationInProgress;
        }

        /// <summary>
        /// The buy button has already opened the store.
        /// </summary>
        public bool NeedToShowStore()
        {
            return storeOpened;
        }

        /// <summary>
        /// The dialog was left unlicensed at the end of the trial.
        /// </summary>
        public bool NeedToShowBuyScreen()
        {
            // True when the dialog still marks the trial as closing the app and no activation
            // succeeded, e.g. an expired trial with continuing disallowed that the user quit.
            return CloseAppTrial && CurrentState != ActivationStates.SuccessScreen;
        }

        /// <summary>
        /// In trial mode the trial page is set up before the commands exist; UpdateTrialPage does
        /// not use them.
        /// </summary>
        public DalriTorWindowViewModel(Window dalriTorWindow, bool supportTrial = false)
        {
            this.dalriTorWindow = dalriTorWindow;
            this.supportTrial = supportTrial;
            if (this.supportTrial)
            {
                CloseAppTrial = true;
                CurrentState = ActivationStates.TrialScreen;
                UpdateTrialPage();
            }


            WelcomeScreenEnterCodeCommand = new DelegateCommand(param =>
            {
                CurrentState = ActivationStates.ActivationScreen;
            });
            WelcomeScreenBuyLicenseCommand = new DelegateCommand(param =>
            {
                // The link is fetched on a background task; the continuation opens it only if the
                // fetch completed without fault or cancellation.
                var getUpgradeUrl = ActivationFramework.Current.FindDelegate(DelegateType.GetStoreLink) as Func<string>;
                var task = Task.Factory.StartNew(() => getUpgradeUrl());
                task.ContinueWith(t => { Process.Start(t.Result); storeOpened = true; }, TaskContinuationOptions.OnlyOnRanToCompletion);
            });
            WelcomeScreenCancelCommand = new DelegateCommand(param =>
            {
                dalriTorWindow.Close();
            });

            // The window closes whatever the outcome; CloseAppTrial is cleared only when the trial
            // start reports success.
            TrialScreenStartTrialCommand = new DelegateCommand(param =>
                {
                    // Perform trial activation
                    if (PerformTrialActivation())
                    {
                        CloseAppTrial = false;
                    }
                    else
                    {
                        // Looks like an error occurred during the trial activation
                        MessageBox.Show("An error occurred during the trial activation, please visit https://support.example for help.");
                    }
                    dalriTorWindow.Close();
                });

            TrialScreenContinueTrialCommand = new DelegateCommand(param =>
            {
                dalriTorWindow.Close();
            });

            // Closes without touching CloseAppTrial, so the caller sees the value UpdateTrialPage
            // left.
            TrialScreenQuitTrialCommand = new DelegateCommand(param =>
            {
                dalriTorWindow.Close();
            });

            ActivationCancelCommand = new DelegateCommand(param =>
            {
                // In trial mode the trial page is rebuilt from the GetTrial delegate rather than
                // just switched to, so the shown time is current.
                if (supportTrial)
                {
                    UpdateTrialPage();
                }
                else
                {
                    CurrentState = ActivationStates.WelcomeScreen;
                }
            });

            ActivationActivateCommand = new DelegateCommand(param =>
            {
                PerformActivation();
            },
            param =>
            {
                // Without the extra fields only the key matters. With them, a valid key, a
                // non-empty name and an email passing EmailValidationRule are all needed; for
                // example a valid key, name "A" and a malformed email give false.
                if (!ShowAdditionalFields)
                {
                    return ActivationFramework.Current.IsKeyValid(ActivationFramework.Current.PrepareKey(ActivationCode));
                }
                var emailResult = new EmailValidationRule().Validate(UserEmail, CultureInfo.CurrentCulture);
                if (ActivationFramework.Current.IsKeyValid(ActivationFramework.Current.PrepareKey(ActivationCode)))
                {
                    if (!string.IsNullOrEmpty(UserName))
                    {
                        return emailResult.IsValid;
                    }
                }
                return false;
            });

            ActivationCodePastedCommand = new DelegateCommand(param =>
            {
                // The setter of ActivationCode runs too, with the same key checks, before the
                // branch below.
                ActivationCode = ActivationFramework.Current.PrepareKey(param.ToString());
                if (ActivationFramework.Current.IsKeyValid(ActivationCode))
                {
                    // A key that needs extra info stops here so the user can fill in name and
                    // email and press Activate; a valid key without that need is activated at
                    // once, and an invalid key just stays in the box.
                    if (ActivationFramework.Current.IsAdditionalInfoNeeded(ActivationCode))
                    {
                        ShowAdditionalFields = true;
                        return;
                    }
                    PerformActivation();
                }
            });

            SuccessQuitCommand = new DelegateCommand(param =>
            {
                dalriTorWindow.Close();
            });

            ErrorCancelCommand = new DelegateCommand(param =>
            {
                // Same return path as ActivationCancelCommand.
                if (supportTrial)
                {
                    UpdateTrialPage();
                }
                else
                {
                    CurrentState = ActivationStates.WelcomeScreen;
                }
            });

            ErrorTryAgainCommand = new DelegateCommand(param =>
            {
                // The previously entered code and fields are kept, so the user can edit and retry.
                CurrentState = ActivationStates.ActivationScreen;
            });

        }


        /// <summary>
        /// Sets ActivationInProgress before the delegate lookup; if no Activate delegate is found
        /// it only traces and returns, leaving that state in place.
        /// </summary>
        private void PerformActivation()
        {
            // Perform activation request
            Trace.WriteLine("Performing activation request.");
            CurrentState = ActivationStates.ActivationInProgress;
            var activate = ActivationFramework.Current.FindDelegate(DelegateType.Activate) as Func<string, string, string, bool?, long>;
            if (activate == null)
            {
                Trace.WriteLine("Unable to find activation method for this application.");
                return;
            }
            Task.Factory.StartNew(() =>
            {
                // KeepUpToDate is passed only when the extra fields are shown; otherwise the
                // nullable flag is null, while name and email are passed either way.
                if (ShowAdditionalFields)
                {
                    return activate(ActivationCode, UserName, UserEmail, KeepUpToDate);
                }
                return activate(ActivationCode, UserName, UserEmail, null);
            }).ContinueWith(OnActivationCompleted);
        }

        /// <summary>
        /// Runs as the continuation of the activation task. The long result is treated as the
        /// address of an ActivationResult structure and copied out with PtrToStructure.
        /// </summary>
        private void OnActivationCompleted(Task<long> task)
        {
            Trace.WriteLine("Activation request was finished.");
            var result = (ActivationResult)Marshal.PtrToStructure(new IntPtr(task.Result), typeof(ActivationResult));
            if (result.Success)
            {
                // Clearing CloseAppTrial here makes NeedToShowBuyScreen false, and the quit-trial
                // button is hidden.
                CurrentState = ActivationStates.SuccessScreen;
                ShowQuitTrial = false;
                CloseAppTrial = false;
                return;
            }
            // Set before the state change so the error screen shows the message when it appears.
            ErrorText = result.Error;
            CurrentState = ActivationStates.ErrorScreen;
        }

        void UpdateTrialPage()
        {
            Trace.WriteLine("Update trial page.");
            // Item1 is used as the trial period and Item2 as the time already passed. If no
            // GetTrial delegate is found, the page is left unchanged.
            var getTrialContent = ActivationFramework.Current.FindDelegate(DelegateType.GetTrial) as Func<Tuple<int, int>>;
            if (getTrialContent != null)
            {
                Trace.WriteLine("Found trial content.");
                var trialContent = getTrialContent();
                // A zero in either value is treated as a trial that has not started, so only the
                // start button is offered.
                if (trialContent.Item2 == 0 || trialContent.Item1 == 0)
                {
                    CurrentState = ActivationStates.TrialScreen;
                    ShowStartTrial = true;
                }
                else
                {
                    // Update trial data
                    TrialPeriod = trialContent.Item1;
                    PassedTrial = trialContent.Item2;
                    // Zero was handled above, so the lower bound here catches negative passed
                    // values, which also count as expired.
                    if (PassedTrial >= TrialPeriod || PassedTrial <= 0)
                    {
                        // Trial period is done
                        CurrentState = ActivationStates.TrialScreen;
                        LeftDaysString = string.Concat(Texts.Current.ViewTitle_TrialExpired, Texts.Current.ViewDescription_TimeTrialExpired);
                        ProgressColor = (Brush)new BrushConverter().ConvertFrom("#FFFB6A5F");
                        // When continuing is disallowed the continue button is hidden and the app
                        // is marked to close; when allowed, the quit button is hidden instead.
                        if (!AllaRoSettings.AllowContinueAtEndOfTrial)
                        {
                            ShowContinueTrial = false;
                            CloseAppTrial = true;
                        }
                        else
                        {
                            ShowQuitTrial = false;
                        }
                    }
                    else
                    {
                        // Trial still running
                        CurrentState = ActivationStates.TrialScreen;
                        // Define left day strings
                        if (TrialPeriod - PassedTrial >= SecondsPerDay)
                        {
                            // Days are counted by dividing each value separately, so partial days
                            // are dropped on both sides. For example, period 90000 and passed 3000
                            // give a difference of 87000, at least one day, and 1 - 0 = 1 day
                            // left.
                            LeftDaysString = TrialTimeFormatter.Format(TrialPeriod / SecondsPerDay - PassedTrial / SecondsPerDay, true, false);
                        }
                        else
                        {
                            // With less than a day left, the remaining hours are shown. For
                            // example, 2592000 - 2542000 gives 50000 seconds, 13 hours.
                            LeftDaysString = TrialTimeFormatter.Format((TrialPeriod - PassedTrial) / SecondsPerHour, false, true);
                        }
                        // A running trial never forces the app to close.
                        ShowContinueTrial = true;
                        CloseAppTrial = false;
                    }
                }
            }
            Trace.WriteLine("Trial page update finished.");
        }

        /// <summary>
        /// Returns false when no StartTrial delegate is found.
        /// </summary>
        bool PerformTrialActivation()
        {
            Trace.WriteLine("Performing trial activation.");
            var method = ActivationFramework.Current.FindDelegate(DelegateType.StartTrial) as Func<long, bool>;
            if (method != null)
            {
                Trace.WriteLine("Extract trial activation method.");
                // Throws when none of the five trial-type flags is set; the exception leaves the
                // start-trial command uncaught.
                if (!AllaRoSettings.TrialType.DMTrialDay &&
                    !AllaRoSettings.TrialType.DMTrialWeek &&
                    !AllaRoSettings.TrialType.DMTrialTwoWeeks &&
                    !AllaRoSettings.TrialType.DMTrialMonth &&
                    !AllaRoSettings.TrialType.DMCustom)
                {
                    throw new Exception("Failed to recognize trial type, no settings");
                }
                TrialType trialType = AllaRoSettings.TrialType;
                // The TrialType structure is copied into unmanaged memory and its address is
                // handed to the delegate as a long.
                IntPtr trialTypePointer = Marshal.AllocHGlobal(Marshal.SizeOf(trialType));
                Marshal.StructureToPtr(trialType, trialTypePointer, false);
                bool activationResult = method(trialTypePointer.ToInt64());
                Trace.WriteLine("Trial activation was finished.");
                return activationResult;
            }
            Trace.TraceError("Unable to find trial activation method for this application.");
            return false;
        }

        #region IDataErrorInfo Members

        public string Error
        {
            // No object-level error is reported; only the per-field indexer below gives messages.
            get { return null; }
        }

        /// <summary>
        /// Returns a message looked up by code for the named field, or null when it is valid. Each
        /// field is checked only after its setter has run once, and the empty-name check applies
        /// only to UserName.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == nameof(UserName))
                {
                    if (isUserNameChanged)
                    {
                        if (string.IsNullOrEmpty(UserName))
                        {
                            return ValidationMessages.Current.Get("E020");
                        }
                    }
                }
                if (columnName == nameof(UserEmail) && isEmailChanged)
                {
                    if (!new EmailValidationRule().Validate(UserEmail, CultureInfo.CurrentCulture).IsValid)
                    {
                        return ValidationMessages.Current.Get("E021");
                    }
                }

                // Uses the same prepared-key validity check as the Activate button, so the field
                // error and the button state agree.
                if (columnName == nameof(ActivationCode) && isActivationCodeChanged)
                {
                    if (!ActivationFramework.Current.IsKeyValid(ActivationFramework.Current.PrepareKey(ActivationCode)))
                    {
                        return ValidationMessages.Current.Get("E000");
                    }
                }

                return null;
            }
        }

        #endregion
    }
}
#pragma warning restore 1591
