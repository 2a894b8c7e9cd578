/*
 * Holds the licensing settings as static state shared by the whole process: company and
 * application identity, version, trial type, language, server addresses, RSA public key and extra
 * store parameters. Setters for the identity and version values check their input and throw
 * ApplicationException when it is empty or malformed. The getters check again, so reading one
 * before it has been given a valid value also throws, and hosts must assign these first. Name
 * values pass through removeCharsFromString, which turns listed punctuation into spaces and listed
 * accented letters into underscores. No member locks, so every caller reads and writes the same
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElbeTor;
using ElbeTor.AllaRo;


namespace ElbeTor.AllaRo
{
    /// <summary>
    /// Static-only in practice: every member is static, so an instance created with new holds no
    /// state of its own.
    /// </summary>
    public class AllaRoSettings
    {

        /// <summary>
        /// These start as "" so that the guarded getters throw until a setter has run. The fields
        /// without an initialiser start as null and are handed out as they are.
        /// </summary>
        private static string _CompanyName = "";
        private static string _ApplicationName = "";
        private static string _ApplicationBundleId = "";
        private static string _ApplicationVersion = "";
        private static string _ApplicationIcon;
        private static string _URLActivationSchema = "";
        private static string _ActivationURL;
        private static string _StoreURL;
        private static string _TrackingURL = "";

        /// <summary>
        /// A struct, so until assigned it has every flag false and a period of 0.
        /// </summary>
        private static TrialType _TrialType;

        /// <summary>
        /// Defaults to "en" without going through the Localization setter's checks.
        /// </summary>
        private static string _Localization = "en";
        private static string _PublicRSAKey;

        /// <summary>
        /// Created once and never replaced. Callers add entries to this single shared instance
        /// through the getter.
        /// </summary>
        private static Dictionary<string, string> _StoreAdditionalParameters = new Dictionary<string, string>();

        private static bool _IsFirstRun = false;
        private static bool _IsBeta = false;

        public static string CompanyName
        {
            get
            {
                if (string.IsNullOrEmpty(_CompanyName))
                    throw new ApplicationException( "MiroTraFrameworkSettings.UseAcceptDecline: where is no CompanyName declared." );

                return _CompanyName;
            }
            set
            {
                // The cleaned value is both checked and stored. "Acme, Inc." is stored as "Acme
                // Inc ", with two spaces and a trailing space. The check uses IsNullOrEmpty, so a
                // value that cleans to only spaces, such as "...", is accepted.
                var v = removeCharsFromString( value );
                if (string.IsNullOrEmpty(v))
                    throw new ApplicationException( "MiroTraFrameworkSettings.UseAcceptDecline: where is no CompanyName declared." );
                _CompanyName = v;
            }
        }

        public static string ApplicationName
        {
            get
            {
                if (string.IsNullOrEmpty(_ApplicationName))
                    throw new ApplicationException( "MiroTraFrameworkSettings.CompanyName: where is no ApplicationName declared." );

                return _ApplicationName;
            }
            set
            {
                // Only the cleaned copy is checked here. The raw value is what gets stored, so
                // punctuation and accents are kept.
                if (string.IsNullOrEmpty(removeCharsFromString( value )))
                    throw new ApplicationException( "MiroTraFrameworkSettings.CompanyName: where is no ApplicationName declared." );
                _ApplicationName = value;
            }
        }

        public static string ApplicationNameDirectory
        {
            get
            {
                // Comes from the AppDomain name rather than from a setter. "MyApp.exe" gives
                // "MyApp exe".
                return removeCharsFromString(AppDomain.CurrentDomain.FriendlyName);
            }
        }


        public static string ApplicationBundleId
        {
            get
            {
                if (string.IsNullOrEmpty(_ApplicationBundleId))
                    throw new ApplicationException("MiroTraFrameworkSettings.CompanyName: where is no ApplicationName declared.");

                return _ApplicationBundleId;
            }
            set
            {
                // Unlike the name setters, this one takes the value without cleaning it.
                if (string.IsNullOrEmpty(value))
                    throw new ApplicationException("MiroTraFrameworkSettings.CompanyName: where is no ApplicationBundleId declared.");
                _ApplicationBundleId = value;
            }
        }

        public static string ApplicationVersion
        {
            get
            {
                Version v = new Version();

                if (string.IsNullOrEmpty(_ApplicationVersion) || (!Version.TryParse( _ApplicationVersion, out v )))
                    throw new ApplicationException( "MiroTraFrameworkSettings.ApplicationVersion: where is no ApplicationVersion declared or string wrogly formated. Should be like [Mayor.Minor.Build.Revision]" );
                return _ApplicationVersion;
            }
            set
            {
                Version v = new Version();
                // The same test as in the getter, so a value that is accepted here will pass on
                // every later read.
                if (string.IsNullOrEmpty(value) || (!Version.TryParse( value, out v )))
                    throw new ApplicationException( "MiroTraFrameworkSettings.ApplicationVersion: where is no ApplicationVersion declared or string wrogly formated. Should be like [Mayor.Minor.Build.Revision]" );
                _ApplicationVersion = value;
            }
        }

        public static string ApplicationIcon
        {
            get
            {
                return _ApplicationIcon;
            }
            set
            {
                _ApplicationIcon = value;
            }
        }

        public static string URLActivationSchema
        {
            get
            {
                return _URLActivationSchema;
            }
            set
            {
                _URLActivationSchema = value;
            }
        }

        /// <summary>
        /// Address the activation request is posted to; the host sets it (runs and tests point it
        /// at the licence-server stand-in on 127.0.0.1).
        /// </summary>
        public static string ActivationURL
        {
            get
            {
                return _ActivationURL;
            }
            set
            {
                _ActivationURL = value;
            }
        }

        /// <summary>
        /// Store page opened by the buy button; the machine id, version and
        /// StoreAdditionalParameters are added as query parameters.
        /// </summary>
        public static string StoreURL
        {
            get
            {
                return _StoreURL;
            }
            set
            {
                _StoreURL = value;
            }
        }

        /// <summary>
        /// Address the start report (TrackInfo JSON) is posted to; while it is empty (the default)
        /// nothing is sent.
        /// </summary>
        public static string TrackingURL
        {
            get
            {
                return _TrackingURL;
            }
            set
            {
                _TrackingURL = value;
            }
        }

        /// <summary>
        /// A public field, so it can be written directly as well as through
        /// AllowContinueAtEndOfTrial. Both paths reach the same value.
        /// </summary>
        static public bool _allowContinueAtEndOfTrial = false;
        public static bool AllowContinueAtEndOfTrial
        {
            get
            {
                return _allowContinueAtEndOfTrial;
            }
            set
            {
                _allowContinueAtEndOfTrial = value;
            }
        }

        public static TrialType TrialType
        {
            get
            {
                return _TrialType;
            }
            set
            {
                _TrialType = value;
            }
        }


        public static string Localization
        {
            get
            {
                return _Localization;
            }
            set
            {
                // Codes are compared with case counted, so only these exact spellings are
                // accepted.
                string[] langs = { 
                    " <-- add Your language here, code 2 chars",
                    "en",
                    "de",
                    "es",
                    "fr",
                    "it",
                    "nl",
                    "pl",
                    "pt",
                    "ru",
                    "sv-SE",
                    "sv",
                    "uk",
                    "zh-CN",
                    "zh-TW"
                };

                // Underscores become hyphens for the checks, so "de_AT" is
                // tested as "de-AT". A null value throws NullReferenceException from Trim.
                string selected = value.Trim().Replace("_", "-");
                string comment = " ... language not in list";

                // Five-character values get a fallback. An unlisted region still passes if its
                // first two letters are a listed language. "de-AT" is not listed, but "de" is, so
                // it is stored. "xx-YY" throws. A listed five-character code such as "zh-CN" skips
                // this branch and passes the exact check below.
                if (selected.Length == 5)
                {
                    if (!langs.Contains(selected))
                    {
                        if (!langs.Contains(selected.Substring(0, 2)))
                        {
                            throw new ApplicationException( comment + value );
                        }
                        // The stored value is the untrimmed original, not selected. "de_AT" is
                        // kept with its underscore.
                        _Localization = value;
                        return;
                    }
                }

                // Every other value must match a list entry exactly after trimming (underscore read
                // as hyphen, so "zh_CN" is "zh-CN"). Case counts, so "EN" throws.
                if (!langs.Contains(selected))
                {
                    throw new ApplicationException( comment + value );
                }
                // As in the branch above, the stored value keeps the caller's spacing and
                // underscores.
                _Localization = value;
            }
        }

        public static string PublicRSAKey
        {
            get
            {
                return _PublicRSAKey;
            }
            set
            {
                _PublicRSAKey = value;
            }
        }

        /// <summary>
        /// Get-only, but the dictionary is mutable: callers add or remove entries directly.
        /// </summary>
        public static Dictionary<string, string> StoreAdditionalParameters
        {
            get
            {
                return _StoreAdditionalParameters;
            }
        }
        public static bool IsFirstRun
        {
            get
            {
                return _IsFirstRun;
            }
            set
            {
                _IsFirstRun = value;
            }
        }

        public static bool IsBeta
        {
            get
            {
                return _IsBeta;
            }
            set
            {
                _IsBeta = value;
            }
        }

        private static string removeCharsFromString(string inputString)
        {
            // Characters in the first set become spaces and those in the second become
            // underscores. The string is never shortened, so its length stays the same. A null
            // input throws NullReferenceException at the first Replace.
            char[] specialChars = "…,-.! ?%\"*/|@#$?{}?¿'?:;()[]".ToCharArray();
            char[] accetChars = "áÁäÄÂâéÉëËèÈêÊñÑòÒöÖùÙüÜ".ToCharArray();

            string clean = inputString;
            foreach (var c in specialChars)
            {
                // Each Replace returns a new string, so clean is reassigned on every pass.
                clean = clean.Replace(c, ' ');
            }
            foreach (var c in accetChars)
            {
                // c + "" makes a one-character string, because an underscore string replacement
                // needs the string overload of Replace.
                clean = clean.Replace(c + "", "_");
            }
            return clean;
        }

    }
}
