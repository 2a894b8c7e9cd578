using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using ElbeTor.AllaRo;
using ElbeTor.FensaNor.API.Args;
using ElbeTor.FensaNor.Data;
using ElbeTor.VelvoDor.InternetHelper;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace ElbeTor.FensaNor.API
{
    /// <summary>
    /// Sends feedback and crash reports to FensaNorFrameworkSettings.FeedbackUrl and keeps the
    /// draft of the form. A report is one multipart/form-data POST: the field "feedback" holds the
    /// FeedbackData JSON and each attached file goes in "fileupload[]". SendReportCompleted tells
    /// whether the server took it.
    /// </summary>
    public class FeedbackFramework
    {
        private const string FormKeyPath = @"SOFTWARE\MiroTra\FensaNorFramework\";
        private const string FormValueName = "FeedbackForm";

        private InternetHelper _internetHelper;

        public event EventHandler<SendFeedbackCompletedEventArgs> SendReportCompleted;

        /// <summary>
        /// Posts the report in the background. The log, the preferences and the system information
        /// go with it only when sendAnonymousInfo is set; a rating of 0 and an empty exception text
        /// are left out.
        /// </summary>
        public void SendReport(string userName, string userEmail, string text, string exceptionText, int feedbackType, int rating, List<string> attachedFiles, bool sendAnonymousInfo)
        {
            var boundary = "----FensaNor" + Guid.NewGuid().ToString("N");
            byte[] body;
            try
            {
                var feedbackData = new FeedbackData
                {
                    email = userEmail,
                    user = userName,
                    appName = AllaRoSettings.ApplicationName,
                    appVer = AllaRoSettings.ApplicationVersion,
                    report_type = ((FeedbackTypes)feedbackType).ToString(),
                    desc = text,
                    date = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    issue_data = string.IsNullOrEmpty(exceptionText) ? null : exceptionText,
                    app_rating = rating > 0 ? rating.ToString(CultureInfo.InvariantCulture) : null,
                    additional_info = FensaNorFrameworkSettings.AdditionalInformation
                };
                if (sendAnonymousInfo)
                {
                    feedbackData.log = LoadLogs();
                    feedbackData.preferences = LoadPreferences();
                    feedbackData.sysinfo = LoadSystemInfo();
                }

                var inputs = new NameValueCollection { { "feedback", JsonConvert.SerializeObject(feedbackData) } };
                var files = new Dictionary<string, Stream>();
                foreach (var path in attachedFiles ?? new List<string>())
                {
                    files[Path.GetFileName(path)] = new MemoryStream(File.ReadAllBytes(path));
                }

                body = new MultipartFormData(boundary, inputs, files).GetHtmlBody();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Send Feedback could not build the report: " + ex.Message);
                OnSendReportCompleted(false);
                return;
            }

            var internetHelper = new InternetHelper { ContentType = "multipart/form-data; boundary=" + boundary };
            internetHelper.RequestCompleted += (sender, args) => OnSendReportCompleted(args.Successful);
            internetHelper.DownloadCanceled += (sender, args) => OnSendReportCompleted(false);
            _internetHelper = internetHelper;
            internetHelper.PostToStream(FensaNorFrameworkSettings.FeedbackUrl, body, new MemoryStream(), true);
        }

        public void CancelSendingFeedback()
        {
            var internetHelper = _internetHelper;
            if (internetHelper != null)
            {
                internetHelper.CancelDownload();
            }
        }

        /// <summary>
        /// The host's ApplicationSettings as JSON.
        /// </summary>
        public string LoadPreferences()
        {
            return JsonConvert.SerializeObject(FensaNorFrameworkSettings.ApplicationSettings);
        }

        /// <summary>
        /// FensaNorFrameworkSettings.Logs when the host set it, else the content of the file at
        /// LogFilePath, which the host may still be writing; null when there is neither.
        /// </summary>
        public string LoadLogs()
        {
            if (!string.IsNullOrEmpty(FensaNorFrameworkSettings.Logs))
            {
                return FensaNorFrameworkSettings.Logs;
            }

            var logFilePath = FensaNorFrameworkSettings.LogFilePath;
            try
            {
                if (string.IsNullOrEmpty(logFilePath) || !File.Exists(logFilePath))
                {
                    return null;
                }

                using (var stream = new FileStream(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Send Feedback could not read the log: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The system information of the dm-sysinfo header as indented JSON; each value that cannot
        /// be read keeps its default. Null when it cannot be collected at all, so that a report
        /// still goes without it.
        /// </summary>
        public string LoadSystemInfo()
        {
            try
            {
                return new HeaderHelper.DMSysInfo().Json;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Send Feedback could not collect the system information: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Keeps the form as JSON in the current user's registry, one draft per application.
        /// </summary>
        public void SaveForm(FeedbackFormData feedbackFormData)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(FormKeyPath + AllaRoSettings.ApplicationName))
            {
                key.SetValue(FormValueName, JsonConvert.SerializeObject(feedbackFormData), RegistryValueKind.String);
            }
        }

        /// <summary>
        /// The form saved last, or null when there is none or it cannot be read.
        /// </summary>
        public FeedbackFormData LoadForm()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(FormKeyPath + AllaRoSettings.ApplicationName))
                {
                    var json = key == null ? null : key.GetValue(FormValueName) as string;
                    return json == null ? null : JsonConvert.DeserializeObject<FeedbackFormData>(json);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Send Feedback could not load the saved form: " + ex.Message);
                return null;
            }
        }

        private void OnSendReportCompleted(bool successful)
        {
            var handler = SendReportCompleted;
            if (handler != null)
            {
                handler(this, new SendFeedbackCompletedEventArgs(successful));
            }
        }
    }
}
