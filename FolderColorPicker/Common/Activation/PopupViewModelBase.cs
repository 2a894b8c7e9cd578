using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ColorConversion;
using ElbeTor.AllaRo.UI.Common.MVVM;
using ElbeTor.DalriTor.UI;

namespace Common.Activation
{
    /// <summary>
    /// Base of the licence pop-ups: derives the licence state from the framework and asks the subclass for the
    /// matching notice; its two commands are the window's buttons.
    /// </summary>
    public abstract class PopupViewModelBase : NotifyPropertyChangedBase
    {
        private string _header;
        private string _description;

        protected PopupViewModelBase()
        {
            PrimaryCommand = new DelegateCommand(parameter => OnPrimaryAction());
            PurchaseCommand = new DelegateCommand(parameter => OpenPurchasePage());
        }

        public abstract string Title { get; }

        public abstract BitmapImage Icon { get; }

        public string Header
        {
            get { return _header; }
            set { _header = value; OnPropertyChanged("Header"); }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }

        /// <summary>
        /// What is left of the licence or the trial.
        /// </summary>
        public TimeSpan RemainingTime { get; protected set; }

        /// <summary>
        /// The licence state SimulateTrial read; MainWindow colours nothing once it has ended.
        /// </summary>
        public LicenseState State { get; private set; }

        public ICommand PrimaryCommand { get; private set; }

        public ICommand PurchaseCommand { get; private set; }

        public abstract void OpenPurchasePage();

        public abstract void OnPrimaryAction();

        public abstract void ShowThankYouPopup();

        public abstract void ShowExpirationNotice();

        public abstract void ShowExpiredNotice();

        /// <summary>
        /// Reads the licence state and shows the notice it calls for: the thank-you pop-up while the trial runs,
        /// the expiration notice for a licence about to end, the expired notice for an ended licence or trial.
        /// With simulate true the stored licence is ignored and the trial path is taken.
        /// </summary>
        public void SimulateTrial(bool simulate)
        {
            TimeSpan remaining;
            State = LicenseStateReader.Read(simulate, out remaining);
            RemainingTime = remaining;
            switch (State)
            {
                case LicenseState.TrialRunning:
                    ShowThankYouPopup();
                    break;
                case LicenseState.LicenseExpiresSoon:
                    ShowExpirationNotice();
                    break;
                case LicenseState.LicenseExpired:
                case LicenseState.TrialEnded:
                    ShowExpiredNotice();
                    break;
            }
        }

        /// <summary>
        /// Opens the framework's activation dialog.
        /// </summary>
        protected void ShowActivationPopup()
        {
            DalriTorWindowController.ShowActivationWindow();
        }
    }
}
