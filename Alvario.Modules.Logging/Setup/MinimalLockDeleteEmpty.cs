/*
 * Extends log4net's minimal-lock model so that each time the lock is released, after the base
 * release, the appender's file is deleted if it exists and is empty, and is otherwise passed to
 * FileHelper.GrantFileAcess; any exception from this step is swallowed.
 */
using log4net.Appender;
using Alvario.Infrastructure.WindowsHelper;
using System.IO;

namespace Alvario.Modules.Logging.Setup
{
    public class MinimalLockDeleteEmpty : FileAppender.MinimalLock
    {
        public override void ReleaseLock()
        {
            base.ReleaseLock();
            try
            {
                var fileInfo = new FileInfo(CurrentAppender.File);
                if (fileInfo.Exists
                    && fileInfo.Length <= 0)
                {
                    fileInfo.Delete();
                }
                else
                {
                    FileHelper.GrantFileAcess(fileInfo.FullName);
                }
            }
            catch { }
        }
    }
}
