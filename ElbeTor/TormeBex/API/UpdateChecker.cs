using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ElbeTor.AllaRo;
using ElbeTor.TormeBex.API.Args;
using ElbeTor.TormeBex.RSS;
using ElbeTor.VelvoDor.InternetHelper;
using Microsoft.Win32;

namespace ElbeTor.TormeBex.API
{
    /// <summary>
    /// Downloads the update feed (TormeBexFrameworkSettings.UpdateFeedUrl) and picks the update to offer: the
    /// newest item above the running version, a pre-release only when beta or test updates are on, and not
    /// the version the user chose to skip nor one that needs a newer system. The feed it reports keeps that
    /// one item only.
    /// </summary>
    internal class UpdateChecker
    {
        private const string SkippedVersionName = "LastInstalled";

        public event EventHandler<UpdateCheckCompletedEventArgs> UpdateCheckCompleted;

        public void CheckForUpdates()
        {
            bool isDevelopmentAvailable = TormeBexFrameworkSettings.CheckForBetaUpdates || TormeBexFrameworkSettings.CheckForTestUpdates;
            // The product id and the flags go into the query, e.g.
            // "?id&is-development-available&is-checking-in-background-available".
            var query = new List<string> { AllaRoSettings.ApplicationBundleId };
            if (isDevelopmentAvailable)
                query.Add("is-development-available");
            if (TormeBexFrameworkSettings.CheckForUpdatesAutomatically)
                query.Add("is-checking-in-background-available");

            var downloader = new InternetHelper();
            downloader.RequestCompleted += (sender, e) => OnDownloadCompleted(e, isDevelopmentAvailable);
            downloader.GetToStream(TormeBexFrameworkSettings.UpdateFeedUrl + "?" + string.Join("&", query), new MemoryStream(), true);
        }

        private void OnDownloadCompleted(RequestCompletedEventArgs e, bool isDevelopmentAvailable)
        {
            UpdateCheckCompletedEventArgs args;
            if (!e.Successful)
            {
                // No answer at all is a connection problem; an answer with an error status is a check error.
                var webError = e.Error as WebException;
                bool noAnswer = webError != null && webError.Status != WebExceptionStatus.ProtocolError;
                args = new UpdateCheckCompletedEventArgs(noAnswer ? UpdateCheckResults.ConnectionProblem : UpdateCheckResults.CheckError, e.Error);
            }
            else
            {
                try
                {
                    args = SelectUpdate(XMLRss.Deserialize(e.Data), isDevelopmentAvailable);
                }
                catch (Exception ex)
                {
                    args = new UpdateCheckCompletedEventArgs(UpdateCheckResults.ParseError, ex);
                }
            }
            var handler = UpdateCheckCompleted;
            if (handler != null)
                handler(this, args);
        }

        private UpdateCheckCompletedEventArgs SelectUpdate(XMLRss rss, bool isDevelopmentAvailable)
        {
            var running = ParseVersion(AllaRoSettings.ApplicationVersion);
            var versions = rss.Items.ToDictionary(item => item, item => ParseVersion(item.RealVersion));

            // Versions compare as versions ("1.10" above "1.9"); on a tie the final release wins.
            XMLItem latest = rss.Items
                .Where(item => (isDevelopmentAvailable || !item.IsBeta) && versions[item] > running)
                .OrderByDescending(item => versions[item]).ThenBy(item => item.IsBeta)
                .FirstOrDefault();
            if (latest == null || latest.RealVersion == GetSkippedVersion())
                return new UpdateCheckCompletedEventArgs(UpdateCheckResults.UpdateDoesNotExist);

            // A missing or unreadable minimum system version counts as met.
            Version minimumSystem;
            if (Version.TryParse(latest.MinimumSystemVersion, out minimumSystem) && Environment.OSVersion.Version < minimumSystem)
                return new UpdateCheckCompletedEventArgs(UpdateCheckResults.UpdateDoesNotExist);

            rss.Items.RemoveAll(item => item != latest);
            rss.enclosureList.RemoveAll(enclosure => enclosure.Item != latest);
            return new UpdateCheckCompletedEventArgs(rss);
        }

        /// <summary>
        /// Missing parts count as 0, so "2.0" and "2.0.0.0" are the same version.
        /// </summary>
        private static Version ParseVersion(string text)
        {
            var version = new Version(text);
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }

        /// <summary>
        /// Remembers the version of the feed's first item, so that later checks do not offer it again.
        /// </summary>
        public void SaveCheckResult(XMLRss rss)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(TormeBexFrameworkSettings.RegistryPath))
                key.SetValue(SkippedVersionName, rss.Items[0].RealVersion, RegistryValueKind.String);
        }

        private static string GetSkippedVersion()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(TormeBexFrameworkSettings.RegistryPath))
                return key == null ? null : key.GetValue(SkippedVersionName) as string;
        }
    }
}
