using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using ElbeTor.AllaRo;
using ElbeTor.FensaNor.API;
using ElbeTor.FensaNor.Data;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Stubs.Feedback;
using Xunit;

namespace Tests.ElbeTor.Feedback
{
    public class FeedbackFrameworkTests : IDisposable
    {
        /// <summary>
        /// Every wait is capped so a lost answer fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
        private readonly FeedbackServer server = new FeedbackServer();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fensanor-" + Guid.NewGuid().ToString("N"));

        public FeedbackFrameworkTests()
        {
            Directory.CreateDirectory(folder);
            // The application name also names the registry key that Dispose deletes.
            AllaRoSettings.ApplicationName = "FeedbackTests";
            AllaRoSettings.ApplicationVersion = "2.1.0.7";
            FensaNorFrameworkSettings.FeedbackUrl = server.Url;
            FensaNorFrameworkSettings.Logs = null;
            FensaNorFrameworkSettings.LogFilePath = Path.Combine(folder, "log1.log");
            // This content is what a report with consent carries as its log.
            File.WriteAllText(FensaNorFrameworkSettings.LogFilePath, "started\nfailed");
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(folder, true);
            // With false, a key that is already gone does not throw.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\MiroTra\FensaNorFramework\FeedbackTests", false);
        }

        /// <summary>
        /// Sending completes asynchronously, and the result stays null if the completion event does
        /// not fire within the timeout.
        /// </summary>
        private static bool? Send(FeedbackFramework framework, Action send)
        {
            bool? successful = null;
            var done = new ManualResetEventSlim();
            framework.SendReportCompleted += (sender, args) => { successful = args.Successful; done.Set(); };
            send();
            done.Wait(Timeout);
            return successful;
        }

        [Fact]
        public void CrashReportReachesTheServerWithLogAndAttachment()
        {
            var attachment = Path.Combine(folder, "screen.txt");
            File.WriteAllText(attachment, "pixels");
            var framework = new FeedbackFramework();

            // The last argument is consent: true brings in the log, preferences and system
            // information.
            var successful = Send(framework, () => framework.SendReport("Ann", "ann@example.org", "It closed when I clicked Apply",
                "System.InvalidOperationException: boom", (int)FeedbackTypes.CrashReport, 0, new List<string> { attachment }, true));

            Assert.True(successful);
            var report = server.WaitForReport(1, Timeout);
            Assert.Equal("pixels", Encoding.UTF8.GetString(report.Files["screen.txt"]));
            var data = JObject.Parse(report.Fields["feedback"]);
            Assert.Equal("ann@example.org", (string)data["email"]);
            Assert.Equal("Ann", (string)data["user"]);
            Assert.Equal("FeedbackTests", (string)data["appName"]);
            Assert.Equal("2.1.0.7", (string)data["appVer"]);
            Assert.Equal("CrashReport", (string)data["report_type"]);
            Assert.Equal("It closed when I clicked Apply", (string)data["desc"]);
            Assert.Equal("System.InvalidOperationException: boom", (string)data["issue_data"]);
            Assert.Equal("started\nfailed", (string)data["log"]);
            // Preferences come through as an empty JSON object here.
            Assert.Equal("{}", (string)data["preferences"]);
            // A rating of 0 leaves app_rating out entirely, while a rating of 4 is sent as the
            // string 4.
            Assert.Null(data["app_rating"]);
        }

        [Fact]
        public void WithoutConsentLogPreferencesAndSystemInfoStayOut()
        {
            var framework = new FeedbackFramework();

            var successful = Send(framework, () => framework.SendReport("Ben", "ben@example.org", "Add a dark theme", "",
                (int)FeedbackTypes.Feedback, 4, new List<string>(), false));

            Assert.True(successful);
            var data = JObject.Parse(server.WaitForReport(1, Timeout).Fields["feedback"]);
            // Without consent these fields are present but null, while the empty issue data is
            // left out altogether.
            Assert.Equal(JTokenType.Null, data["log"].Type);
            Assert.Equal(JTokenType.Null, data["preferences"].Type);
            Assert.Equal(JTokenType.Null, data["sysinfo"].Type);
            Assert.Null(data["issue_data"]);
            Assert.Equal("4", (string)data["app_rating"]);
        }

        [Fact]
        public void UnreachableServerOrMissingAttachmentReportsFailure()
        {
            var framework = new FeedbackFramework();
            var missing = Path.Combine(folder, "gone.txt");
            // A missing attachment fails the send even though the server is up.
            Assert.False(Send(framework, () => framework.SendReport("Cy", "cy@example.org", "text", "", (int)FeedbackTypes.BugReport, 0,
                new List<string> { missing }, false)));

            // Once the server is disposed, a fresh framework cannot reach it and reports failure.
            server.Dispose();
            var offline = new FeedbackFramework();
            Assert.False(Send(offline, () => offline.SendReport("Cy", "cy@example.org", "text", "", (int)FeedbackTypes.BugReport, 0,
                new List<string>(), false)));
        }

        [Fact]
        public void SendCancelledBeforeTheAnswerIsNotSuccessful()
        {
            // The answer is held back a second, so cancelling at 300 ms lands before it arrives.
            server.AnswerDelay = TimeSpan.FromSeconds(1);
            var framework = new FeedbackFramework();

            Assert.False(Send(framework, () =>
            {
                framework.SendReport("Eve", "eve@example.org", "text", "", (int)FeedbackTypes.Feedback, 0, new List<string>(), false);
                Thread.Sleep(300);
                framework.CancelSendingFeedback();
            }));
        }

        [Fact]
        public void SavedFormIsLoadedBack()
        {
            var framework = new FeedbackFramework();
            framework.SaveForm(new FeedbackFormData
            {
                UserName = "Dee", UserEmail = "dee@example.org", Description = "draft", FeedbackType = (int)FeedbackTypes.SupportRequest,
                Rating = 2, IsSuccessful = false, AttachedFiles = new List<string> { "a.txt" }
            });

            // A new framework instance reads the saved form back, rather than the instance that
            // saved it.
            var form = new FeedbackFramework().LoadForm();

            Assert.Equal("Dee", form.UserName);
            Assert.Equal("draft", form.Description);
            Assert.Equal((int)FeedbackTypes.SupportRequest, form.FeedbackType);
            Assert.False(form.IsSuccessful);
            Assert.Equal(new List<string> { "a.txt" }, form.AttachedFiles);
        }
    }
}
