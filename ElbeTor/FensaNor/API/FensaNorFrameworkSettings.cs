/*
 * Holds process-wide settings in static fields, with no instances or initialization order. Any
 * code that sets a value changes it for every later reader. The string values stay null until
 * something assigns them.
 */
using System.Collections.Generic;

namespace ElbeTor.FensaNor.API
{
    public class FensaNorFrameworkSettings
    {
        /// <summary>
        /// Created once with the type. The getter has no setter and returns this same dictionary
        /// each time, so callers add or change entries directly, and those changes are shared by
        /// all readers.
        /// </summary>
        static Dictionary<string, object> applicationSettings = new Dictionary<string, object>();

        public static Dictionary<string, object> ApplicationSettings
        {
            get
            {
                return applicationSettings;
            }
        }

        /// <summary>
        /// Null until assigned; the setter stores any value as given, with no validation.
        /// </summary>
        static string additionalInformation;

        public static string AdditionalInformation
        {
            get
            {
                return additionalInformation;
            }
            set
            {
                additionalInformation = value;
            }
        }

        static string logFilePath;

        public static string LogFilePath
        {
            get
            {
                return logFilePath;
            }
            set
            {
                logFilePath = value;
            }
        }

        static string feedbackUrl;

        /// <summary>
        /// The address that FeedbackFramework posts reports to. The code names no server, so the
        /// host sets it; while it is empty every send fails.
        /// </summary>
        public static string FeedbackUrl
        {
            get
            {
                return feedbackUrl;
            }
            set
            {
                feedbackUrl = value;
            }
        }

        /// <summary>
        /// Kept apart from LogFilePath, so setting one does not change the other.
        /// </summary>
        static string logs;

        public static string Logs
        {
            get
            {
                return logs;
            }
            set
            {
                logs = value;
            }
        }
    }
}
