/*
 * Tracks how much one cleaning run removes and, at the end, hands the result either to the running
 * user-interface application or to the saved user settings. ReportWantClean starts a run: it
 * zeroes the run total and sets a target of the saved total plus the requested size.
 * ReportCleanned adds to both counters, and ReportFinished compares the counters against the
 * target. For example, with 1000 already saved and 300 requested, the target is 1300; cleaning 250
 * leaves 50 short, so ReportFinished(true) shows the warning and returns 250.
 */
using System.Windows;

namespace ReminderSystem.Monitors.Helpers
{
    using CleanMyPC.Common;

    using Reminders;

    using Alvario.Common.Helper;
    using Alvario.Infrastructure;
    using Alvario.Modules.Language.Managers;

    public class MonitorSizeHelper
    {
        #region Fields

        private long cleanedSize;

        private long realCleanedSize = UserSettings.CountOfActions;

        private long totalCleanedSizeWouldBeWhenFinished = long.MaxValue;

        #endregion

        public void ReportCleanned(long size)
        {
            this.realCleanedSize += size;
            this.cleanedSize += size;
        }

        public long ReportFinished(bool mustShowMsgIfNotAllCleaned)
        {
            // The warning needs both a shortfall against the target and the caller's permission
            // flag.
            if (this.totalCleanedSizeWouldBeWhenFinished - this.realCleanedSize > 0 && mustShowMsgIfNotAllCleaned)
            {
                CleanMyPC.Common.MessageManager.ShowMessage(
                    TranslationManager.Instance.Translate("NotAllCleanedIsCleanedMessage"),
                    Alvario.Infrastructure.MessageManager.MessageTypes.warning,
                    Application.Current.MainWindow);
            }

            // While the user-interface process runs, the size is only passed on to it, and the
            // settings are not touched here.
            if (ProcessHelper.IsProcessRunning(UserDataFolders.UserInterfaceAppExeName))
            {
                CleanMyPcLauncher.UpdateCleanedSize(this.cleanedSize.ToString());

                return this.cleanedSize;
            }

            // Otherwise the run adds to the saved running total and becomes the last-cleaned
            // value, and both are saved at once.
            UserSettings.Current.TotalCleaned += this.cleanedSize;
            UserSettings.Current.LastTimeCleaned = this.cleanedSize;
            UserSettings.Current.Save(true);


            return this.cleanedSize;
        }

        public void ReportWantClean(long sizeWanted)
        {
            this.cleanedSize = 0;
            this.realCleanedSize = UserSettings.Current.TotalCleaned;
            this.totalCleanedSizeWouldBeWhenFinished = this.realCleanedSize + sizeWanted;
        }
    }
}
