using System;
using System.Collections.Generic;
using System.IO;

namespace Alvario.Common.Uninstall.Parser
{
    /// <summary>
    /// Resolves folder aliases in traced paths to this machine's folders. A null path throws from
    /// IndexOf.
    /// </summary>
    public static class TracedAliasMatcher
    { 
        /// <summary>
        /// Keys compare ignoring case. Duplicate keys, even ones differing only in case, make this
        /// initializer throw and fail the whole type. GetFolderPath returns an empty string for a
        /// folder this system lacks, and an empty entry leaves paths unchanged. Several aliases
        /// share one folder.
        /// </summary>
        private static Dictionary<string, string> _matcherData = new Dictionary<string, string>(new IgnoreCaseKeyComparer())
        {
            { "{ADMINTOOLS}", Environment.GetFolderPath(Environment.SpecialFolder.AdminTools) },
            { "{ALTSTARTUP}", Environment.GetFolderPath(Environment.SpecialFolder.Startup) },
            { "{APPLICATIONDATA}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) },
            { "{COMMONADMINTOOLS}", Environment.GetFolderPath(Environment.SpecialFolder.CommonAdminTools) },
            { "{COMMONALTSTARTUP}", Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup) },
            { "{COMMONAPPLICATIONDATA}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) },
            { "{COMMONDESKTOPDIRECTORY}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory) },
            { "{COMMONDOCUMENTS}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) },
            { "{COMMONFAVORITES}", Environment.GetFolderPath(Environment.SpecialFolder.Favorites) },
            { "{COMMONMUSIC}", Environment.GetFolderPath(Environment.SpecialFolder.CommonMusic) }, 
            { "{COMMONPICTURES}", Environment.GetFolderPath(Environment.SpecialFolder.CommonPictures) },
            { "{COMMONPROGRAMS}", Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) },
            { "{COMMONSTARTMENU}", Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu) },
            { "{COMMONSTARTUP}", Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup) },
            { "{COMMONTEMPLATES}", Environment.GetFolderPath(Environment.SpecialFolder.CommonTemplates) },
            { "{COMMONVIDEOS}", Environment.GetFolderPath(Environment.SpecialFolder.CommonVideos) },
            { "{COOKIES}", Environment.GetFolderPath(Environment.SpecialFolder.Cookies) },
            { "{DESKTOP}", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) },
            { "{FAVORITES}", Environment.GetFolderPath(Environment.SpecialFolder.Favorites) },
            { "{FONTS}", Environment.GetFolderPath(Environment.SpecialFolder.Fonts) },
            { "{HISTORY}", Environment.GetFolderPath(Environment.SpecialFolder.History) },
            { "{INTERNETCACHE}", Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) },
            { "{LOCALAPPDATA}", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) },
            { "{MYMUSIC}", Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) },
            { "{MYPICTURES}", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) },
            { "{MYVIDEOS}", Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) },
            { "{NETWORKSHORTCUTS}", Environment.GetFolderPath(Environment.SpecialFolder.NetworkShortcuts) },
            { "{PERSONAL}", Environment.GetFolderPath(Environment.SpecialFolder.Personal) },
            { "{PRINTERSHORTCUTS}", Environment.GetFolderPath(Environment.SpecialFolder.PrinterShortcuts) },
            { "{PROGRAMFILES}", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) },
            { "{PROGRAMFILESX86}", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) },
            { "{PROGRAMFILESCOMMON}", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) },
            { "{PROGRAMFILESCOMMONX86}", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86) },
            { "{PROGRAMS}", Environment.GetFolderPath(Environment.SpecialFolder.Programs) },
            { "{RECENT}", Environment.GetFolderPath(Environment.SpecialFolder.Recent) },
            { "{RESOURCES}", Environment.GetFolderPath(Environment.SpecialFolder.Resources) },
            { "{SENDTO}", Environment.GetFolderPath(Environment.SpecialFolder.SendTo) },
            { "{STARTMENU}", Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) },
            { "{STARTUP}", Environment.GetFolderPath(Environment.SpecialFolder.Startup) },
            { "{SYSTEM}", Environment.GetFolderPath(Environment.SpecialFolder.System) },
            { "{SYSTEMX86}", Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) },
            { "{TEMPLATES}", Environment.GetFolderPath(Environment.SpecialFolder.Templates) },
            { "{WINDOWS}", Environment.GetFolderPath(Environment.SpecialFolder.Windows) },
            { "{USERDESKTOP}", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) }
        };
        

        /// <summary>
        /// Runs after the field initializer, so the table already exists. The indexer replaces an
        /// existing value where Add would throw. On SecurityException both aliases map to empty,
        /// which leaves their paths unchanged. On any other failure they stay absent, so their
        /// paths resolve to an empty string.
        /// </summary>
        static TracedAliasMatcher()
        {
            try
            {
                // If this throws, neither alias is written.
                Path.GetTempPath();
                _matcherData["{COMMONAPPDATA}"] = Path.GetTempPath();
                _matcherData["{APPDATA}"] = Path.GetTempPath();
            }
            catch (System.Security.SecurityException)
            {
                _matcherData["{COMMONAPPDATA}"] = string.Empty;
                _matcherData["{APPDATA}"] = string.Empty;
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// No "{...}" token returns the input as is. A known token with an empty folder also returns
        /// the input. An unknown token returns string.Empty. Otherwise the folder is joined with
        /// the text after the token.
        /// </summary>
        public static string ReplaceAliasToRealPath(string aliasedPath)
        {
            string alias = GetAliasToken(aliasedPath);

            if (string.IsNullOrEmpty(alias))
            {
                return aliasedPath;
            }

            if (_matcherData.ContainsKey(alias))
            {
                string realPath = _matcherData[alias];

                if(string.IsNullOrEmpty(realPath))
                {
                    return aliasedPath;
                }

                // Backslashes are trimmed off the tail first because Path.Combine returns a rooted
                // second argument alone and drops realPath.
                return Path.Combine(realPath, GetPathWithoutAlias(aliasedPath));
            }

            return string.Empty;
        }

        /// <summary>
        /// The token is the first "{...}" with its brackets: " X {Y}\z" gives "{Y}". It is empty
        /// when there is no "{" or no "}" after it.
        /// </summary>
        private static string GetAliasToken(string aliasedPath)
        {
            int openBracket = aliasedPath.IndexOf("{");
            int closeBracket = openBracket < 0 ? -1 : aliasedPath.IndexOf("}", openBracket);

            if (closeBracket < 0)
                return string.Empty;

            return aliasedPath.Substring(openBracket, closeBracket - openBracket + 1);
        }

        /// <summary>
        /// Keeps what follows the first "}", trimming spaces and backslashes at both ends:
        /// "A {B}\c\ " gives "c".
        /// </summary>
        private static string GetPathWithoutAlias(string aliasedPath)
        {
            int closeBracket = aliasedPath.IndexOf("}");

            if (closeBracket < 0)
                return aliasedPath;

            return aliasedPath.Substring(closeBracket + 1).Trim(new[] { ' ', '\\' });
        }
    }
}
