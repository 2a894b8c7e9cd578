/*
 * Reading Current builds the one ApplicationHost, and its private constructor does all the work in
 * a fixed order. InitializeFramework fills static settings first: AllaRo app and trial data,
 * TormeBex update options, the feedback log path and the signing keys. It then reports the start
 * to TrackingFramework. Only after that is the LicenseViewModel created, which binds itself to
 * SubscriptionWindow.Current. The window is closed unless something has made it visible. Finally,
 * automatic update checking starts, with a callback that shows any update in a modal window.
 */
using Common.Core.Utils;
using Common.Core.Windows.Forms;
using Common.WinInterop.Helpers;
using Common.Windows;
using ElbeTor.AllaRo;
using ElbeTor.FensaNor.API;
using ElbeTor.DMTracking.API;
using ElbeTor.TormeBex.API;
using ElbeTor.TormeBex.RSS;
using ElbeTor.TormeBex.UI;
using FolderColorPicker;
using System;
using System.Windows;
using System.Windows.Media.Imaging;


namespace ColorConversion
{
    /// <summary>
    /// Lazily created singleton that configures the ElbeTor framework, creates the licence view
    /// model and starts update checks.
    /// </summary>
    public sealed class ApplicationHost : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Stays null until Current is first read; after that it holds the only instance.
        /// </summary>
        private static ApplicationHost _current;

        private readonly LicenseViewModel _activationVm;

        public static ApplicationHost Current
        {
            // The ?? assignment builds and stores the instance on the first read and returns the
            // stored one afterwards. As a result, the constructor's settings, tracking call and
            // update check run once for each stored instance.
            get { return _current ?? (_current = new ApplicationHost()); }
        }

        private ApplicationHost()
        {
            #region Framework initialization

            // Runs before the view model is created, so every static framework setting and the log
            // path are already assigned when LicenseViewModel and the update check start.
            InitializeFramework();

            // The LicenseViewModel constructor makes itself the DataContext of
            // SubscriptionWindow.Current, so the window shows this instance's texts.
            _activationVm = new LicenseViewModel();


            ActivationVm.SimulateTrial(false);

            // With no notice due the pop-up window is never shown; closed, it does not keep the process alive
            // after MainWindow.
            if (SubscriptionWindow.Current.Visibility != Visibility.Visible)
                SubscriptionWindow.Current.Close();

            // The dispatcher of the running WPF application is passed together with the callback;
            // the callback receives the RSS text and builds the update window from it.
            new UpdatesFramework().AutoCheckUpdate(Application.Current.Dispatcher, xmlRss =>
            {
                var updateWindow = new TormeBexWindow(xmlRss)
                {
                    BigIconSource = new BitmapImage(new Uri(@"pack://application:,,,/Images/icon_256.png"))
                };

                // ShowDialog blocks the callback until the user closes the update window.
                updateWindow.ShowDialog();
            });

            #endregion
        }

        public LicenseViewModel ActivationVm { get { return _activationVm; } }

        private void InitializeFramework()
        {
            #region App

            AllaRoSettings.CompanyName = AppConstants.CompanyName;
            AllaRoSettings.ApplicationName = AppConstants.ApplicationName;

            AllaRoSettings.ApplicationBundleId = "YOUR_APPLICATION_BUNDLE_ID";
            // The cast requires Application.Current to be FolderColorPicker.App and throws
            // InvalidCastException otherwise; the version reported is that app's file version.
            AllaRoSettings.ApplicationVersion = ((FolderColorPicker.App)FolderColorPicker.App.Current).AppInfo.FileVersion;
            
            AllaRoSettings.Localization = "en";

            AllaRoSettings.IsFirstRun = false;
            AllaRoSettings.IsBeta = false;

            // Without a licence the program runs as a month's trial from its first start.
            AllaRoSettings.TrialType = new TrialType { DMTrialMonth = true };

            #endregion

            #region Updates

            TormeBexFrameworkSettings.CheckForBetaUpdates = false;
            TormeBexFrameworkSettings.CheckForTestUpdates = false;
            // Updates are checked automatically, but only on the regular channel, since beta and
            // test checks are turned off.
            TormeBexFrameworkSettings.CheckForUpdatesAutomatically = true;

            TormeBexFrameworkSettings.UpdateArguments = "/silent";

            #endregion

            #region Feedback

            // When GetLatestLogFile returns null, LogFilePath is not assigned here and keeps its
            // earlier value.
            var logFile = ColorizerProgram.GetLatestLogFile();

            if (logFile != null)
            {
                FensaNorFrameworkSettings.LogFilePath = logFile.FullName;
            }

            #endregion

            #region Certificates

            // The \r\n sequences keep the PEM line breaks inside a one-line string literal.
            AllaRoSettings.PublicRSAKey = "-----BEGIN PUBLIC KEY-----\r\nMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAzLCnCF8IBIas8DGX6Ok8\r\n0kPltIoKBdwGMhZu2McqzL9txpcVXdV0PVIszYvZ24BoKXuD6x9uRDPYCJMsqGh8\r\nswCttctDJgiifKYDuiwDfuAZTkwDt7cGzczZYx6FNVim2feNSrcj5ux+o3jXVjG5\r\nQuLdRox+X6YlCICRUKMw0Jd7t6drpVhb/S75W51ZwpgrazS0FJu10ZPgxV4F298d\r\nVnjPZP9VgrHqPgNwPggdtfnxCBRd8tGMVZe7t9y7XBr5D4qUzxsMCqdCMvFggfQk\r\n8KNk5l6a5i23rZvyB/1TcT3GkaqMQsBN29q8VIaaZgeyNbnbDH4CzpESZE5Mhhfi\r\n9QIDAQAB\r\n-----END PUBLIC KEY-----";
            TormeBexFrameworkSettings.PublicDSAKey = "-----BEGIN PUBLIC KEY-----\r\nMIIBtzCCASsGByqGSM44BAEwggEeAoGBANmZMISqk1b7kTRMa3p0xVi+nvChm125\r\nW6TFuAIN6QgjK0K2edLMGJ7kYFHxdnqwEsYXacerWRBfAWtDK9tZ1z5nQ60BCajo\r\n7awOK+p043IkSlU+PXNft1RJifFxcRxahI1Qrn6X9JnuaL7Eab3ddF34wiSli6RE\r\nlk22gplNB74DAhUAtwCrtRnn4yhtKV/ulVsdV2hQNSECgYBiTQXuRWl8Qy6jGKGp\r\n30smb0OCNH4YZF7ZU+KO8OBvvEGR1jJut2IsJWB2Z6UlIImgvZQl6Qjb0M54HCsx\r\nztkrLwAba5OkHAtGrKlUQ73BbBNzBLEJ5qIisrG23r4JuUnQYo9EMc96+n7DUex9\r\nHLE/jywT0xDWv8gMt5iuquroMwOBhQACgYEA1NW0sQJZz9PMTL1I9IYsqXoYUgJ/\r\nDmsPFnfmYvVIx1ST69eGwlTnSaxcEFM3GDjq5GJXrSCCEvcTFq3YJ+i6Rpj4abrX\r\nDpmZnza8spZZMScYaMmHNcwArwe7kRarjxi3ZttR1M5CRphr35b5uCrqcy0Vp6sR\r\nxZa8kJQZPk3JUZw=\r\n-----END PUBLIC KEY-----";

            #endregion

            #region Framework

            // Called last, after every setting above has been assigned.
            TrackingFramework.Current.ApplicationStarted();

            #endregion
        }
    }
}
