/*
 * Deletes a set of files and then a set of directories, trying each one up to attemptionsCount
 * times and ignoring failures. Files go first so the directories that held them can become empty.
 * Directories are sorted deepest first by counting separator characters, so children are removed
 * before parents. This order matters because Directory.Delete without recursion only removes empty
 * directories.
 */
namespace Alvario.Common.Helper.IOHelper
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class SystemEntriesReleaser
    {
        public static void Release(ICollection<string> files, ICollection<string> directories, int attemptionsCount = 1)
        {
			FinalizeFiles(files, attemptionsCount);
			// E.g. C:\a\b (two separators) is deleted before C:\a (one).
			FinalizeDirectories(directories.OrderByDescending(item => item.Count(c => c == Path.DirectorySeparatorChar)), attemptionsCount);
		}

        private static void FinalizeFiles(IEnumerable<string> files, int attemptionsCount)
        {
            foreach (var file in files)
            {
                PerformActionLoop(() => {
                    try
                    {
                        File.Delete(file);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }, attemptionsCount);
			}
        }

        private static void FinalizeDirectories(IEnumerable<string> directories, int attemptionsCount)
        {
			foreach (var directory in directories)
			{
				PerformActionLoop(() => {
					try
					{
						Directory.Delete(directory);
						return true;
					}
					catch
					{
						return false;
					}
				}, attemptionsCount);
			}
		}

        /// <summary>
        /// Retries immediately with no delay and stops at the first true result. With
        /// attemptionsCount of 0 or less the action never runs and false is returned; the callers
        /// here discard the result.
        /// </summary>
        private static bool PerformActionLoop(System.Func<bool> action, int attemptionsCount)
        {
            var result = false;
			for (int i = 0; i < attemptionsCount; i++)
			{
                try
                {
                    result = action.Invoke();
                }
                catch
                {
                }
                if (result)
                    break;
			}
			return result;
        }
    }
}
