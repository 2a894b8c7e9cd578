/*
 * Maps the current ActivationStates to a Visibility for panels whose converter parameter names a
 * screen. Each state shows only the panel with the matching name. ActivationInProgress is the
 * exception: it shows both the activation and in-progress panels. Every other case gives Hidden.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ElbeTor.DalriTor.UI.States;

namespace ElbeTor.DalriTor.UI.Converters
{
	public class CurrentStateToVisibilityConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Unboxing throws if value is null or is not a boxed ActivationStates.
			ActivationStates currentState = (ActivationStates)value;
			string expectedState = parameter != null ? (string)parameter : "";

			switch (currentState)
			{
				case ActivationStates.WelcomeScreen:
					// Upper-casing the parameter makes the match case-insensitive, so
					// "welcomeScreen" and "WelcomeScreen" both match here.
					if (expectedState.ToUpperInvariant().Equals("WELCOMESCREEN"))
					{
						return Visibility.Visible;
					}
					break;
				case ActivationStates.TrialScreen:
					if (expectedState.ToUpperInvariant().Equals("TRIALSCREEN"))
					{
						return Visibility.Visible;
					}
					break;
				case ActivationStates.TrialProgressScreen:
					if (expectedState.ToUpperInvariant().Equals("TRIALPROGRESSSCREEN"))
					{
						return Visibility.Visible;
					}
					break;
				case ActivationStates.ActivationScreen:
					if (expectedState.ToUpperInvariant().Equals("ACTIVATIONSCREEN"))
					{
						return Visibility.Visible;
					}
					break;
				case ActivationStates.ActivationInProgress:
					// With state ActivationInProgress, the parameters "ActivationScreen" and
					// "ActivationInProgressScreen" each give Visible.
					if (expectedState.ToUpperInvariant().Equals("ACTIVATIONSCREEN") ||
						expectedState.ToUpperInvariant().Equals("ACTIVATIONINPROGRESSSCREEN"))
					{
						return Visibility.Visible;
					}
					break;
				case ActivationStates.ErrorScreen:
					if (expectedState.ToUpperInvariant().Equals("ERRORSCREEN"))
					{
						return Visibility.Visible;
					}
					break;
				case ActivationStates.SuccessScreen:
					if (expectedState.ToUpperInvariant().Equals("SUCCESSSCREEN"))
					{
						return Visibility.Visible;
					}
					break;
			}

			// Hidden, not Collapsed, so panels that do not match still keep their layout space.
			return Visibility.Hidden;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// This converter is one-way only.
			throw new NotSupportedException();
		}

		#endregion
	}
}
