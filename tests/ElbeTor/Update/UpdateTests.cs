using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using ElbeTor.AllaRo;
using ElbeTor.TormeBex.API;
using ElbeTor.TormeBex.API.Args;
using ElbeTor.TormeBex.RSS;
using ElbeTor.TormeBex.UI.Localization;
using Microsoft.Win32;
using Stubs.Update;
using Xunit;

namespace Tests.ElbeTor.Update
{
    /// <summary>
    /// Each test gets a new instance, so each has its own feed server and a cleared registry key.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        private const string AppName = "UpdateTests";
        private readonly UpdateFeedServer server = new UpdateFeedServer("Colorizer");

        public UpdateTests()
        {
            AllaRoSettings.CompanyName = "Tests";
            AllaRoSettings.ApplicationName = AppName;
            AllaRoSettings.ApplicationBundleId = "tests.update";
            AllaRoSettings.ApplicationVersion = "1.5.0.0";
            // This key holds the skipped version and the automatic-check choice, so clearing it
            // keeps tests independent.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\MiroTra\TormeBexFramework\" + AppName, false);
            TormeBexFrameworkSettings.CheckForBetaUpdates = false;
            TormeBexFrameworkSettings.CheckForTestUpdates = false;
            TormeBexFrameworkSettings.UpdateFeedUrl = server.FeedUrl;
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// TrySetResult ignores later calls, so only the first answer counts. The test fails after
        /// 15 s with "no answer".
        /// </summary>
        private static T Wait<T>(Action<Action<T>> start)
        {
            var done = new TaskCompletionSource<T>();
            start(value => done.TrySetResult(value));
            Assert.True(done.Task.Wait(15000), "no answer");
            return done.Task.Result;
        }

        private static UpdateCheckCompletedEventArgs Check()
        {
            var updates = new UpdatesFramework();
            return Wait<UpdateCheckCompletedEventArgs>(done =>
            {
                updates.CheckUpdateCompleted += (s, e) => done(e);
                updates.CheckUpdates();
            });
        }

        [Theory]
        [InlineData(false, "1.10.0", false, "?tests.update")]
        [InlineData(true, "2.0.0", true, "?tests.update&is-development-available")]
        public void CheckOffersTheNewestAllowedReleaseComparedAsVersions(bool beta, string version, bool isBeta, string query)
        {
            // Versions are compared as numbers: 1.10.0 beats 1.9.0. "2.0.0b1" is offered only with
            // beta checks, as RealVersion "2.0.0" with IsBeta set.
            foreach (var release in new[] { "1.4.0", "1.9.0", "2.0.0b1", "1.10.0" })
                server.Publish(release);
            TormeBexFrameworkSettings.CheckForBetaUpdates = beta;

            var result = Check();

            Assert.Equal(UpdateCheckResults.UpdateExist, result.Reason);
            Assert.Equal("Colorizer", result.FinalUpdateRss.Title);
            var item = Assert.Single(result.FinalUpdateRss.Items);
            Assert.Equal(version, item.RealVersion);
            Assert.Equal(isBeta, item.IsBeta);
            // One request per check. The query carries the bundle id, plus
            // is-development-available when beta checks are on.
            Assert.Equal("/feed.xml" + query, server.Requests.Single());
        }

        [Fact]
        public void NoUpdateWhenNothingNewerFitsThisSystem()
        {
            server.Publish("1.4.0");
            server.Publish("1.5");
            Assert.Equal(UpdateCheckResults.UpdateDoesNotExist, Check().Reason);

            // A required system version of 999.0 is above any real system.
            server.Publish("2.0.0", minSystemVersion: "999.0");
            Assert.Equal(UpdateCheckResults.UpdateDoesNotExist, Check().Reason);
        }

        [Fact]
        public void SkippedVersionIsRememberedAndNotOfferedAgain()
        {
            server.Publish("2.0.0");
            var first = Check();
            Assert.Equal(UpdateCheckResults.UpdateExist, first.Reason);

            // Skipping stores the version as LastInstalled. Only a newer release is offered
            // afterwards.
            new UpdatesFramework().SaveSkipThisVersion(first.FinalUpdateRss);

            using (var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\MiroTra\TormeBexFramework\" + AppName))
                Assert.Equal("2.0.0", key.GetValue("LastInstalled"));
            Assert.Equal(UpdateCheckResults.UpdateDoesNotExist, Check().Reason);
            server.Publish("2.1.0");
            Assert.Equal("2.1.0", Check().FinalUpdateRss.Items[0].RealVersion);
        }

        [Fact]
        public void FailedChecksAreReported()
        {
            // An empty enclosure makes the release unreadable, reported as ParseError with a
            // NotSupportedException.
            server.Publish("2.0.0").Add(new System.Xml.Linq.XElement("enclosure"));
            var hidden = Check();
            Assert.Equal(UpdateCheckResults.ParseError, hidden.Reason);
            Assert.IsType<NotSupportedException>(hidden.Error);

            server.FeedStatus = 500;
            Assert.Equal(UpdateCheckResults.CheckError, Check().Reason);

            // Done last, because after this no request can reach the feed.
            server.Dispose();
            Assert.Equal(UpdateCheckResults.ConnectionProblem, Check().Reason);
        }

        [Fact]
        public void AutomaticCheckFollowsTheStoredChoice()
        {
            // First start: the host's value is stored and the automatic check asks the feed. No update, so
            // the window is not opened through the dispatcher (whose BeginInvoke Mono lacks).
            TormeBexFrameworkSettings.CheckForUpdatesAutomatically = true;
            var updates = new UpdatesFramework();
            var result = Wait<UpdateCheckCompletedEventArgs>(done =>
            {
                updates.CheckUpdateCompleted += (s, e) => done(e);
                updates.AutoCheckUpdate(Dispatcher.CurrentDispatcher, rss => { });
            });
            Assert.Equal(UpdateCheckResults.UpdateDoesNotExist, result.Reason);
            Assert.Single(server.Requests);

            // The user turned it off in the window; the host's value at the next start does not override it.
            using (var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\MiroTra\TormeBexFramework\" + AppName, true))
                key.SetValue("AutomaticCheckForUpdates", false, RegistryValueKind.DWord);
            TormeBexFrameworkSettings.CheckForUpdatesAutomatically = true;
            new UpdatesFramework().AutoCheckUpdate(Dispatcher.CurrentDispatcher, rss => { });
            // A skipped check raises no completion event, so the test waits briefly and then
            // checks that no new request arrived.
            Thread.Sleep(300);
            Assert.False(TormeBexFrameworkSettings.CheckForUpdatesAutomatically);
            Assert.Single(server.Requests);
        }

        [Fact]
        public void DownloadedInstallerIsCheckedAgainstItsSignature()
        {
            var installer = Encoding.ASCII.GetBytes(new string('x', 100000));
            var url = server.AddFile("files/setup.exe", installer);
            TormeBexFrameworkSettings.PublicDSAKey = server.PublicKeyPem;
            server.Publish("2.0.0", releaseNotesHtml: "<p>New colours</p>");
            var rss = Check().FinalUpdateRss;
            var updates = new UpdatesFramework();

            var notes = Wait<ReleaseNotesDownloadCompletedEventArgs>(done =>
            {
                updates.ReleaseNotesDownloadCompleted += (s, e) => done(e);
                updates.DownloadReleaseNotes(rss.Items[0].ReleaseNotesLink);
            });
            Assert.Equal("<p>New colours</p>", notes.HTML);

            // Progress ends at exactly 1.0. The file is saved under the enclosure's name in the
            // Updates folder.
            Assert.True(Download(rss, url, server.Sign(installer), out double progress).IsValid);
            Assert.Equal(1.0, progress);
            Assert.Equal(installer, File.ReadAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Tests", AppName, "Updates", "setup.exe")));

            // A signature over other bytes makes IsValid false. A missing file gives null
            // arguments.
            Assert.False(Download(rss, url, server.Sign(Encoding.ASCII.GetBytes("other")), out progress).IsValid);
            Assert.Null(Download(rss, server.BaseUrl + "files/missing.exe", server.Sign(installer), out progress));

            // Cancelled at the first progress: the partial file is deleted.
            var large = new byte[4 << 20];
            rss.enclosureList.Clear();
            rss.enclosureList.Add(new XMLRssEnclosure(server.AddFile("files/large.exe", large), "large.exe", server.Sign(large)));
            var updates2 = new UpdatesFramework();
            updates2.DownloadProgressChanged += (s, e) => updates2.CancelUpdate();
            Wait<DownloadCanceldEventArgs>(done =>
            {
                updates2.DownloadCanceled += (s, e) => done(e);
                updates2.DownloadUpdate(rss);
            });
            Assert.False(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Tests", AppName, "Updates", "large.exe")));
        }

        private static DownloadCompletedEventArgs Download(XMLRss rss, string url, string signature, out double progress)
        {
            rss.enclosureList.Clear();
            rss.enclosureList.Add(new XMLRssEnclosure(url, "setup.exe", signature));
            var updates = new UpdatesFramework();
            double last = 0;
            updates.DownloadProgressChanged += (s, e) => last = e.Percent;
            var result = Wait<DownloadCompletedEventArgs>(done =>
            {
                updates.DownloadCompleted += (s, e) => done(e);
                updates.DownloadUpdate(rss);
            });
            progress = last;
            return result;
        }

        [Fact]
        public void HostDsaKeyIsAcceptedAndGarbageRefused()
        {
            TormeBexFrameworkSettings.PublicDSAKey = "-----BEGIN PUBLIC KEY-----\r\nMIIBtzCCASsGByqGSM44BAEwggEeAoGBANmZMISqk1b7kTRMa3p0xVi+nvChm125\r\nW6TFuAIN6QgjK0K2edLMGJ7kYFHxdnqwEsYXacerWRBfAWtDK9tZ1z5nQ60BCajo\r\n7awOK+p043IkSlU+PXNft1RJifFxcRxahI1Qrn6X9JnuaL7Eab3ddF34wiSli6RE\r\nlk22gplNB74DAhUAtwCrtRnn4yhtKV/ulVsdV2hQNSECgYBiTQXuRWl8Qy6jGKGp\r\n30smb0OCNH4YZF7ZU+KO8OBvvEGR1jJut2IsJWB2Z6UlIImgvZQl6Qjb0M54HCsx\r\nztkrLwAba5OkHAtGrKlUQ73BbBNzBLEJ5qIisrG23r4JuUnQYo9EMc96+n7DUex9\r\nHLE/jywT0xDWv8gMt5iuquroMwOBhQACgYEA1NW0sQJZz9PMTL1I9IYsqXoYUgJ/\r\nDmsPFnfmYvVIx1ST69eGwlTnSaxcEFM3GDjq5GJXrSCCEvcTFq3YJ+i6Rpj4abrX\r\nDpmZnza8spZZMScYaMmHNcwArwe7kRarjxi3ZttR1M5CRphr35b5uCrqcy0Vp6sR\r\nxZa8kJQZPk3JUZw=\r\n-----END PUBLIC KEY-----";
            // Assert.Throws needs the exact type, so the setter must throw a plain Exception for a
            // malformed key.
            Assert.Throws<Exception>(() => TormeBexFrameworkSettings.PublicDSAKey = "-----BEGIN PUBLIC KEY-----\r\nAAAA\r\n-----END PUBLIC KEY-----");
        }

        [Fact]
        public void WindowTextsLoadFromTheEmbeddedCatalogue()
        {
            Texts.LoadLocalization();
            // The catalogue separates the two sentences with "\n".
            Assert.Equal("The update check failed." + "\n" + "Please try again later.", Texts.Current.Errors_CheckError);
            Assert.Contains("{1}", Texts.Current.ReleaseNotes_Description);
        }
    }
}
