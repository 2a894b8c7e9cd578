using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SearchHelper
{
    /// <summary>
    /// Places that depend on the machine's layout.
    /// </summary>
    public static class SpecificPaths
    {
        /// <summary>
        /// The names of the user profile folders: the folders beside the current user's profile
        /// (%USERPROFILE%).
        /// </summary>
        public static IEnumerable<string> AllUsers
        {
            get
            {
                string profile = Environment.GetEnvironmentVariable("USERPROFILE");

                if (string.IsNullOrEmpty(profile))
                    profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

                string users = Path.GetDirectoryName(profile.TrimEnd(Path.DirectorySeparatorChar));

                if (string.IsNullOrEmpty(users) || !Directory.Exists(users))
                    return Enumerable.Empty<string>();

                return Directory.GetDirectories(users).Select(Path.GetFileName).ToList();
            }
        }

        /// <summary>
        /// The root of the system drive, such as "C:\".
        /// </summary>
        public static string GetDiscC
        {
            get { return Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows)); }
        }

        public static List<string> PossibleNamesProgramFiles
        {
            get { return new List<string> { "Program Files", "Program Files (x86)" }; }
        }
    }
}
