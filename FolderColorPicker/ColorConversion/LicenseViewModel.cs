/*
 * Supplies the title, icon and notice texts for the subscription popup and opens it. Each Show
 * method first sets Header and Description and then calls SubscriptionWindow.Current.Popup. The
 * window's DataContext is set to this instance, so it displays the texts just assigned.
 */
using Common.Activation;
using Common.Activation.SpringSoft;
using Common.Windows;
using ElbeTor.DMTracking.API;
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Common.Factories;
using Common.Core.Windows.Forms;
using Common.WinInterop.Helpers;

namespace ColorConversion
{
    public sealed class LicenseViewModel : PopupViewModelBase
    {
        private readonly string _title = AppConstants.ApplicationName;

        /// <summary>
        /// Loaded once per instance from the application's resources through a pack URI.
        /// </summary>
        private readonly BitmapImage _icon = new BitmapImage(new Uri(@"pack://application:,,,/Images/icon_256.png"));

        public LicenseViewModel()
        {
            // Each new instance replaces the window's DataContext, so the window shows the
            // instance created last.
            SubscriptionWindow.Current.DataContext = this;
        }

        public override string Title { get { return _title; } }

        public override BitmapImage Icon { get { return _icon; } }

        public sealed override void OpenPurchasePage()
        {
            // Hands the store address to ProcessHelper.SafeStartBrowserLink.
            ProcessHelper.SafeStartBrowserLink("https://store.example/folder-colorizer-2");
        }

        public sealed override void OnPrimaryAction()
        {
            // The primary button opens the activation popup provided by PopupViewModelBase.
            base.ShowActivationPopup();
        }

        public override void ShowThankYouPopup()
        {
            Header = "Thanks for installing Folder Colorizer 2!";
            Description = "You've already successfully installed Folder Colorizer 2! The beta is over.\nBuy a license to colorize unlimited amount of folders & boost your productivity.";
            SubscriptionWindow.Current.Popup();
        }

        public override void ShowExpirationNotice()
        {
            // Under one day left counts as "today", one to two days as "tomorrow".
            if (RemainingTime < TimeSpan.FromDays(1))
            {
                Header = "Your license will expire today.";
                Description = "This is a friendly reminder that your existing license will expire today.\nTo continue using it – please renew your one-year license today.";
            }
            else if (RemainingTime < TimeSpan.FromDays(2))
            {
                Header = "Your license will expire tomorrow.";
                Description = "This is a friendly reminder that your existing license will expire tomorrow.\nTo continue using it – please renew your one-year license today.";
            }
            else
            {
                // At exactly two days or more, the rounded day count is shown; for example, 5.6
                // days reads "expire in 6 days". Math.Round rounds halves to even, so 2.5 days
                // reads "2 days".
                Header = "Your license will expire soon.";
                Description = "This is a friendly reminder that your existing license will expire in " + Math.Round(RemainingTime.TotalDays) + " days.\nTo continue using it – please renew your one-year license today.";
            }

            // Opened after whichever branch has set the texts.
            SubscriptionWindow.Current.Popup();
        }

        public override void ShowExpiredNotice()
        {
            Header = "Your license has expired.";
            // Title returns the application name, so the message names the application.
            Description = "To continue using " + Title + ", you need to purchase a license renewal.\nIf you already done so, enter your license key. If not – please click the button below to continue.";
            SubscriptionWindow.Current.Popup();
        }
    }
}
