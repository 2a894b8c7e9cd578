/*
 * Shows a view element only when the window's current update state matches the string passed as
 * the binding's converter parameter, so several panels can bind to the same state and each shows
 * for one state alone.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ElbeTor.TormeBex.UI.States;

namespace ElbeTor.TormeBex.UI.Converters
{
    internal class CurrentStateToVisibilityConverter: IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unbox throws if the bound value is null or not an UpdateStates, so the binding
            // must supply the enum itself.
            var state = (UpdateStates)value;
            // A missing parameter becomes an empty string, which matches no case and so yields
            // Collapsed.
            var stateForVisibility = parameter != null ? parameter.ToString() : "";

            switch (state)
            {

                case UpdateStates.CheckUpdatesState:
                    if (stateForVisibility == "check")
                        return Visibility.Visible;
                    break;
                case UpdateStates.LatestVersionState:
                    if (stateForVisibility == "latest")
                        return Visibility.Visible;
                    break;
                case UpdateStates.ReleaseNotesState:
                    if (stateForVisibility == "release")
                        return Visibility.Visible;
                    break;
            }

            // Reached for any state other than the three above, or when the parameter does not
            // match the state. For example, LatestVersionState with parameter "latest" returns
            // Visible, but with "check" it falls through to here.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter only works in one direction, so bindings that use it must not write
            // back.
            throw new NotSupportedException();
        }

        #endregion
    }
}
