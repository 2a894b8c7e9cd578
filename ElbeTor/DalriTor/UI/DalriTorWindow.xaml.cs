/*
 * Code-behind for the activation dialog. Each constructor loads the window icon and the big
 * product logo, then sets a DalriTorWindowViewModel as DataContext, and that view model drives the
 * screens. The parameterless and allowTrial constructors pass a trial flag to the view model; the
 * URL constructor cleans an activation code and hides the window from the taskbar. Size changes
 * recentre the window, and closing may invoke CoreSettings.BuyFunction.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using ElbeTor.DalriTor.API;
using ElbeTor.DalriTor.UI.States;

namespace ElbeTor.DalriTor.UI
{
	public partial class DalriTorWindow : Window, IComponentConnector
	{
		private bool cb3c7069fc689076940724dd59828ca9b;

		private bool ca70322ecad4d8650c40cb9ea40ea8343;

		private bool c3d6c7bc955387ca7fcc1b28b09bf28e8;

		public static readonly DependencyProperty BigIconSourceProperty = DependencyProperty.Register("BigIconSource", typeof(BitmapSource), typeof(DalriTorWindow), new PropertyMetadata(default(BitmapSource)));

		public BitmapSource BigIconSource
		{
			get
			{
				return (BitmapSource)GetValue(BigIconSourceProperty);
			}
			set
			{
				SetValue(BigIconSourceProperty, value);
			}
		}

		public bool ShowEnterActivationNumberScreenAtStart
		{
			get
			{
				return ca70322ecad4d8650c40cb9ea40ea8343;
			}
			set
			{
				ca70322ecad4d8650c40cb9ea40ea8343 = value;
				// The screen switches only once a constructor has set DataContext, and it switches
				// for both true and false.
				DalriTorWindowViewModel dalriTorWindowViewModel = base.DataContext as DalriTorWindowViewModel;
				if (dalriTorWindowViewModel != null)
				{
					dalriTorWindowViewModel.CurrentState = ActivationStates.ActivationScreen;
				}
			}
		}

		public DalriTorWindow()
		{
			Debugger.NotifyOfCrossThreadDependency();
			InitializeComponent();
			cd877f2c64cf653ac977b6690a57b981d();
			c44c120b78d53514735ce46223f7759d3();
			// Passes true, so this behaves like the allowTrial: true constructor except that the
			// stored field stays false.
			base.DataContext = new DalriTorWindowViewModel(this, true);
		}

		public DalriTorWindow(string urlActivation)
		{
			Debugger.NotifyOfCrossThreadDependency();
			InitializeComponent();
			cd877f2c64cf653ac977b6690a57b981d();
			c44c120b78d53514735ce46223f7759d3();
			if (!string.IsNullOrEmpty(urlActivation))
			{
				urlActivation = urlActivation.Replace("dmauth://", string.Empty);
				urlActivation = urlActivation.Replace("\r", string.Empty);
				urlActivation = urlActivation.Replace("\n", string.Empty);
			}

			base.DataContext = new DalriTorWindowViewModel(this, false)
			{
				UrlActivationCode = urlActivation
			};
			base.ShowInTaskbar = false;
		}

		public DalriTorWindow(bool allowTrial)
		{
			Debugger.NotifyOfCrossThreadDependency();
			cb3c7069fc689076940724dd59828ca9b = allowTrial;
			InitializeComponent();
			cd877f2c64cf653ac977b6690a57b981d();
			c44c120b78d53514735ce46223f7759d3();
			base.DataContext = new DalriTorWindowViewModel(this, allowTrial);
		}

		private void cd877f2c64cf653ac977b6690a57b981d()
		{
			try
			{
				base.Icon = BitmapFrame.Create(new Uri("pack://application:,,,/ElbeTor;component/DalriTorWindow/axt.ico"));
			}
			catch
			{
			}
		}

		private void c44c120b78d53514735ce46223f7759d3()
		{
			// An empty, relative or unreadable ProductLogo throws inside this try, and
			// BigIconSource then stays at its null default.
			try
			{
				Uri uriSource = new Uri(CoreSettings.ProductLogo, UriKind.Absolute);
				BigIconSource = BitmapFrame.Create(uriSource);
			}
			catch
			{
			}
		}

		private void DalriTorWindow_OnSizeChanged(Object sender, SizeChangedEventArgs e)
		{
			// For example, a 1920-wide work area and an 800-wide window give a Left of 560.
			base.Left = (SystemParameters.WorkArea.Width - e.NewSize.Width) / 2.0;
			base.Top = (SystemParameters.WorkArea.Height - e.NewSize.Height) / 2.0;
		}

		private void DalriTorWindow_OnClosed(object sender, EventArgs e)
		{
			Debugger.NotifyOfCrossThreadDependency();
			DalriTorWindowViewModel dalriTorWindowViewModel = base.DataContext as DalriTorWindowViewModel;
			// BuyFunction runs only when the buy screen is due and neither the activation popup
			// nor the store is; a null BuyFunction is skipped.
			if (dalriTorWindowViewModel != null && !dalriTorWindowViewModel.NeedToShowActivationPopup() && !dalriTorWindowViewModel.NeedToShowStore() && dalriTorWindowViewModel.NeedToShowBuyScreen())
			{
				ElbeTor.DalriTor.API.CoreSettings.BuyFunction?.Invoke();
			}
		}
	}
}
