/*
 * Holds process-wide settings for the update framework in static members. Only the automatic-check
 * flag is persisted: it lives as a DWord under a per-user registry key built from
 * AllaRoSettings.ApplicationName. A nullable reader lets the public setter tell "nothing stored"
 * apart from a stored false. The DSA public key must be set, and pass validation, before it is
 * read; the other members are in-memory values with no checks.
 */
namespace ElbeTor.TormeBex.API
{
    using System;
    using Microsoft.Win32;
    using ElbeTor.AllaRo;
    using ElbeTor.VelvoDor.Cryptography;

    static public class TormeBexFrameworkSettings
    {
        #region CheckForBetaUpdates

        /// <summary>
        /// Kept in memory only; nothing here reads or writes it to the registry, so it resets to
        /// false on each start.
        /// </summary>
        static bool _checkForBetaUpdates;

        static public bool CheckForBetaUpdates
        {
            get
            {
                return _checkForBetaUpdates;
            }
            set
            {
                _checkForBetaUpdates = value;
            }
        }

        #endregion
        #region CheckForTestUpdates

        /// <summary>
        /// Like the beta flag, in memory only and false until set.
        /// </summary>
        static bool _checkForTestUpdates;

        static public bool CheckForTestUpdates
        {
            get
            {
                return _checkForTestUpdates;
            }
            set
            {
                _checkForTestUpdates = value;
            }
        }

        #endregion

        /// <summary>
        /// Opens the key for writing and creates it when missing; unlike the reader, it catches
        /// nothing, so registry errors reach the caller.
        /// </summary>
        static internal void SetCheckForUpdatesAutomatically( bool value )
        {
            RegistryKey lKey = Registry.CurrentUser.OpenSubKey( RegistryPath, true );
            if ( lKey == null )
            {
                lKey = Registry.CurrentUser.CreateSubKey( RegistryPath );
            }
            // The null check skips the write when no key could be had.
            if ( lKey != null )
            {
                // A bool written as a DWord is stored as 1 or 0.
                lKey.SetValue( "AutomaticCheckForUpdates", value, RegistryValueKind.DWord );
                lKey.Close();
            }
        }

        #region CheckForUpdatesAutomatically

        static public bool CheckForUpdatesAutomatically
        {
            get
            {
                // Null means nothing usable is stored; the getter then reports false rather than a
                // default.
                bool? isAutomatic = GetCheckForUpdatesAutomatically();

                if ( isAutomatic != null )
                {
                    return isAutomatic.Value;
                }

                return false;
            }
            set
            {
                // The host sets this on every start: it is only the default until a choice is
                // stored, and the dialog stores the user's choice through
                // SetCheckForUpdatesAutomatically.
                if ( GetCheckForUpdatesAutomatically() == null )
                    SetCheckForUpdatesAutomatically( value );
            }
        }

        /// <summary>
        /// Returns null in three cases: a missing key, a missing value, or any exception while
        /// reading.
        /// </summary>
        static private bool? GetCheckForUpdatesAutomatically()
        {
            try
            {
                RegistryKey lKey = Registry.CurrentUser.OpenSubKey( RegistryPath, false );
                if ( lKey == null )
                {
                    return null;
                }

                Object lValue = lKey.GetValue( "AutomaticCheckForUpdates" );
                lKey.Close();
                if ( lValue == null )
                {
                    return null;
                }

                // A stored DWord comes back as an int, so 1 gives true and 0 gives false; a value
                // that cannot convert throws and is caught below.
                return Convert.ToBoolean( lValue );
            }
            catch ( Exception lException )
            {
                // The failure is only logged to the console, and the caller sees null, the same as
                // "not set".
                Console.WriteLine( "Impossible to get TormeBexFrameworkSettings.AutomaticCheckForUpdates : " + lException.Message );
                return null;
            }
        }

        #endregion

        /// <summary>
        /// The per-user key of the update settings: the check flag and the skipped version.
        /// </summary>
        static internal string RegistryPath
        {
            // Built on each read, so a change to ApplicationName points later reads and writes at
            // a different key.
            get { return @"SOFTWARE\MiroTra\TormeBexFramework\" + AllaRoSettings.ApplicationName; }
        }


        /// <summary>
        /// Empty means no key has been set; the getter throws until a valid key replaces it.
        /// </summary>
        static private string _PublicDSAKey = String.Empty;

        #region PublicDSAKey

        static public String PublicDSAKey
        {
            get
            {
                // Throws instead of returning the empty value, so verification cannot run without
                // a key.
                if ( String.IsNullOrEmpty( _PublicDSAKey ) )
                {
                    throw new Exception( "The DSA key parameter was not set. Call the method \"ElbeTor.TormeBexFrameworkSettings.PublicDSAKey\" at the start of the application." );
                }
                return _PublicDSAKey;
            }
            set
            {
                // Every value must pass DSAVerifier.IsDSAKeyValid, so a key that fails the check is
                // rejected and the previous key stays in place.
                if ( !DSAVerifier.IsDSAKeyValid( value ) )
                {
                    throw new Exception( "Cannot set a default value for the DSA key parameter" );
                }
                _PublicDSAKey = value;
            }
        }

        #endregion

        /// <summary>
        /// Null by default; the setter takes any value unchecked.
        /// </summary>
        static private String _UpdateArguments = null;

        /// <summary>
        /// The address of the update feed (RSS). Null until set, so a check without it fails.
        /// </summary>
        static public String UpdateFeedUrl { get; set; }

        #region UpdateArguments

        static public String UpdateArguments
        {
            get
            {
                return _UpdateArguments;
            }
            set
            {
                _UpdateArguments = value;
            }
        }

        #endregion

        /// <summary>
        /// Null by default; this class only stores the delegate and never calls it.
        /// </summary>
        static private Action _ActionBeforeStartUpdater = null;

        #region ActionBeforeStartUpdater

        static public Action ActionBeforeStartUpdater
        {
            get
            {
                return _ActionBeforeStartUpdater;
            }
            set
            {
                _ActionBeforeStartUpdater = value;
            }
        }

        #endregion
    }
}
