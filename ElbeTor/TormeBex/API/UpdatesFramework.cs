/*
 * Runs the update workflow: checking for updates, downloading release notes into memory,
 * downloading an update package to a local file, checking its DSA signature and launching it. Each
 * step reports back through this class's events, raised by protected virtual helpers.
 * DownloadUpdate keeps the target path in _AppSource and the open file in _Stream, which its
 * callbacks close. InstallUpdate later starts whatever _AppSource names, so it is meant to follow
 * a completed DownloadUpdate. _Downloader is replaced by each download, and CancelUpdate acts on
 * the latest one.
 */
using System;
using System.IO;
using System.Linq;
using ElbeTor.TormeBex.RSS;
using System.Diagnostics;
using ElbeTor.Utils;
using System.Windows.Threading;
using ElbeTor.TormeBex.API.Args;
using ElbeTor.VelvoDor.Cryptography;
using ElbeTor.VelvoDor.InternetHelper;

namespace ElbeTor.TormeBex.API
{
    public class UpdatesFramework
    {
        /// <summary>
        /// Set only by DownloadUpdate; until then it is null, so starting it fails and
        /// InstallUpdate returns false.
        /// </summary>
        string _AppSource;
        FileStream _Stream;
        InternetHelper _Downloader = new InternetHelper();
        public event EventHandler<UpdateCheckCompletedEventArgs> CheckUpdateCompleted;
        protected virtual void RaiseCheckUpdateCompleted(UpdateCheckCompletedEventArgs e)
        {
            // Copying the delegate to a local before the null check keeps a handler removed
            // between the check and the call from causing a null invocation.
            var check = CheckUpdateCompleted;
            if (check != null)
                check(this, e);
        }

        public event EventHandler<DownloadProgressEventArgs> DownloadProgressChanged;
        protected virtual void RaiseDownloadProgressChanged(DownloadProgressEventArgs e)
        {
            var progress = DownloadProgressChanged;
            if (progress != null)
                progress(this, e);
        }

        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        protected virtual void RaiseDownloadCompleted(DownloadCompletedEventArgs e)
        {
            var com = DownloadCompleted;
            if (com != null)
                com(this, e);
        }

        public event EventHandler<ReleaseNotesDownloadCompletedEventArgs> ReleaseNotesDownloadCompleted;
        protected virtual void RaiseReleaseNotesDownloadCompleted(ReleaseNotesDownloadCompletedEventArgs e)
        {
            var c = ReleaseNotesDownloadCompleted;
            if (c != null)
                c(this, e);
        }

        public event EventHandler<DownloadCanceldEventArgs> DownloadCanceled;
        protected virtual void RaiseDownloadCanceled(DownloadCanceldEventArgs e)
        {
            var c = DownloadCanceled;
            if (c != null)
                c(this, e);
        }

        //检查更新
        public void CheckUpdates()
        {
            // A fresh checker per call; its result is passed on unchanged as this object's
            // CheckUpdateCompleted.
            UpdateChecker checker = new UpdateChecker();
            checker.UpdateCheckCompleted += delegate(object ss, UpdateCheckCompletedEventArgs e) {
                RaiseCheckUpdateCompleted(e);
            };
            checker.CheckForUpdates();
        }

        //下载RSS说明页
        public void DownloadReleaseNotes(string link)
        {
            MemoryStream notesStream = new MemoryStream();

            // Replacing the shared downloader means a later CancelUpdate targets this
            // release-notes request rather than any earlier update download.
            _Downloader = new InternetHelper();
            _Downloader.RequestCompleted += delegate(object s, RequestCompletedEventArgs e)
            {
                // An empty stream yields string.Empty instead of being read, so subscribers always
                // get a string.
                if (notesStream.Length != 0)
                    RaiseReleaseNotesDownloadCompleted(new ReleaseNotesDownloadCompletedEventArgs(StreamHelpers.ReadToEnd(notesStream, null, true)));
                else
                    RaiseReleaseNotesDownloadCompleted(new ReleaseNotesDownloadCompletedEventArgs(string.Empty));
            };
            _Downloader.GetToStream(link, notesStream, true);
        }

        //下载XMLRss
        public void DownloadUpdate(XMLRss xmlRSS)
        {
            string folder;
            try
            {
                // If the app-data path cannot be built, the package goes to the system temp folder
                // instead.
                folder = AppDataLocation.CombinePath(ConstString.INFO_PATH, true);
            }
            catch
            {
                folder = Path.GetTempPath();
            }
            // Only the first enclosure is used, and First throws if the list is empty. GetFileName
            // drops any directory part of the enclosure name.
            string enclosureFileName = Path.GetFileName(xmlRSS.enclosureList.First().fileName);
            _AppSource = Path.Combine(folder, enclosureFileName);
            if (File.Exists(_AppSource))
            {
                try
                {
                    File.Delete(_AppSource);
                }
                catch
                {
                    // When the old file cannot be deleted, a new name avoids the clash: the
                    // enclosure name, FILE_NAME_SEPARATOR, then the first eight characters of a
                    // new GUID string with GUID_SEPARATOR removed.
                    string fileName = string.Concat(enclosureFileName, ConstString.FILE_NAME_SEPARATOR, Guid.NewGuid().ToString().Replace(ConstString.GUID_SEPARATOR, "").Substring(0, 8));
                    _AppSource = Path.Combine(folder, fileName);
                }
            }
            _Downloader = new InternetHelper();
            _Downloader.DownloadProgressChanged += delegate(object ss, DownloadProgressChangedEventArgs e)
            {
                // Progress is a fraction from 0 to 1, e.g. 512 of 2048 bytes gives 0.25. A
                // TotalSize of 0 gives NaN or infinity, not an exception.
                RaiseDownloadProgressChanged(new DownloadProgressEventArgs((double)e.DownloadedSize / e.TotalSize));
            };
            // On cancellation the partial file is closed and deleted, a failed delete is ignored,
            // and DownloadCanceled is raised.
            _Downloader.DownloadCanceled += delegate(object ss, DownloadCanceledEventArgs e)
            {
                try
                {
                    _Stream.Close();
                    File.Delete(_AppSource);
                }
                catch
                {

                }
                RaiseDownloadCanceled(new DownloadCanceldEventArgs());
            };
            _Downloader.RequestCompleted += delegate(object ss, RequestCompletedEventArgs e)
            {
                _Stream.Close();
                // A failed transfer is a download error (null arguments), not a validation error.
                if (e.Successful)
                {
                    // The file was closed above, before verification, so the signature is checked
                    // against the fully written file. A bad signature reports false rather than
                    // raising an error.
                    if (DSAVerifier.Validate(_AppSource, xmlRSS.enclosureList.First().dsaSignature, TormeBexFrameworkSettings.PublicDSAKey))
                    {
                        RaiseDownloadCompleted(new DownloadCompletedEventArgs(true));
                        return;
                    }
                    RaiseDownloadCompleted(new DownloadCompletedEventArgs(false));
                    return;
                }
                RaiseDownloadCompleted(null);
            };
            // The file is created only after every handler is attached, and FileMode.Create
            // truncates any leftover file at that path.
            _Stream = new FileStream(_AppSource, FileMode.Create);
            _Downloader.GetToStream(xmlRSS.enclosureList.First().url, _Stream, true);
        }

        //取消下载
        public void CancelUpdate()
        {
            _Downloader.CancelDownload();
        }

        //安装updateer
        public bool InstallUpdate()
        {
            try
            {
                // Starts the downloaded file with the configured arguments and returns true once
                // launched, without waiting for it to finish.
                Process.Start(_AppSource, TormeBexFrameworkSettings.UpdateArguments);
                return true;
            }
            catch (Exception e)
            {
                // The exception text is logged after the INSTALL_MSI_EXCEPTION prefix before false
                // is returned.
                MiroTraTrackingUtils.TrackCustomError(string.Concat(ConstString.INSTALL_MSI_EXCEPTION, e.ToString()));
                return false;
            }
        }

        //保存跳过本次更新的版本
        public void SaveSkipThisVersion(XMLRss xmlRss)
        {
            // Stores the given release through UpdateChecker.SaveCheckResult.
            UpdateChecker checker = new UpdateChecker();
            checker.SaveCheckResult(xmlRss);
        }

        //自动检测更新
        public void AutoCheckUpdate(Dispatcher dispatcher, Action<XMLRss> runWindowAction)
        {
            // Each call adds another handler, even when automatic checks are off, so a later
            // manual CheckUpdates also opens the window. runWindowAction is queued on the given
            // dispatcher rather than run on the thread raising the event.
            CheckUpdateCompleted += (ss, e) =>
            {
                if (e.Reason == UpdateCheckResults.UpdateExist)
                    dispatcher.BeginInvoke(new Action(() => runWindowAction(e.FinalUpdateRss)), new object[0]);

            };
            // The handler is attached before the check starts, so the result is not missed.
            if (TormeBexFrameworkSettings.CheckForUpdatesAutomatically)
                this.CheckUpdates();
        }

        public bool IsGuest()
        {
            try
            {
                // Returns true only when the data has an "IsGuest" entry equal to exactly "true";
                // empty data gives false, and any exception while reading is swallowed as false.
                var UpdateData = LocalDataManager.GetUpdateData();
                if (UpdateData.Count != 0)
                {
                    if (UpdateData["IsGuest"] == "true")
                        return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

    }
}
