using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ElbeTor.DalriTor.UI.States;

namespace ElbeTor.DalriTor.UI
{
	public static class DalriTorWindowController
	{
		private static Window c0042683b16ddf7c1b8ff0b21ee84fd8d;

		private static string c13e464c0a46b1203e9f03b553d55e7f1;

		static DalriTorWindowController()
		{
			// The dialog texts come from the embedded Texts file of the current culture.
			ElbeTor.DalriTor.UI.Localization.Texts.LoadLocalization();
			// BigIconSource must be an absolute URI, because new Uri(string) rejects relative
			// strings.
			BigIconSource = "pack://application:,,,/ElbeTor;component/DalriTorWindow/axt.ico";
		}

		internal static Window CurrentWindow
		{
			get
			{
				return c0042683b16ddf7c1b8ff0b21ee84fd8d;
			}
			set
			{
				c0042683b16ddf7c1b8ff0b21ee84fd8d = value;
			}
		}

		public static string BigIconSource
		{
			get
			{
				return c13e464c0a46b1203e9f03b553d55e7f1;
			}
			set
			{
				c13e464c0a46b1203e9f03b553d55e7f1 = value;
			}
		}

		public static void ShowActivationWindow()
		{
			DalriTorWindow dalriTorWindow = new DalriTorWindow();
			// Replaces the icon set by the window constructor. Here a bad BigIconSource throws
			// instead of being ignored.
			dalriTorWindow.Icon = BitmapFrame.Create(new Uri(BigIconSource));
			// Blocks until the window closes.
			dalriTorWindow.ShowDialog();
		}

		public static void ShowActivationWindow(string urlActivation)
		{
			// Empty or null URLs skip the constructor's prefix and newline stripping.
			DalriTorWindow dalriTorWindow = new DalriTorWindow(urlActivation);
			dalriTorWindow.Icon = BitmapFrame.Create(new Uri(BigIconSource));
			dalriTorWindow.ShowDialog();
		}

		/// <summary>
		/// Returns true when the application must close: the trial has ended, continuing after
		/// it is not allowed, and the dialog was left without a licence.
		/// </summary>
		public static bool ShowTrialWindow()
		{
			DalriTorWindow dalriTorWindow = new DalriTorWindow(allowTrial: true);
			dalriTorWindow.Icon = BitmapFrame.Create(new Uri(BigIconSource));
			dalriTorWindow.ShowDialog();
			return ((DalriTorWindowViewModel)dalriTorWindow.DataContext).CloseAppTrial;
		}
	}
}
