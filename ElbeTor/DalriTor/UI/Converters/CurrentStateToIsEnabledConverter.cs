/*
 * Turns the current ActivationStates into a bool for IsEnabled bindings. It is true only when the
 * state is ActivationScreen and the converter parameter names that state, in any letter case.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ElbeTor.DalriTor.UI.States;

namespace ElbeTor.DalriTor.UI.Converters
{
	public class CurrentStateToIsEnabledConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			ActivationStates currentState = (ActivationStates)value;
			// A missing parameter becomes an empty string, so it matches nothing.
			string expectedState = parameter != null ? (string)parameter : "";

			switch (currentState)
			{
				case ActivationStates.ActivationScreen:
					if (expectedState.ToUpperInvariant().Equals("ACTIVATIONSCREEN"))
					{
						return true;
					}
					break;
			}

			// Every other state gives false, ActivationInProgress included.
			return false;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
