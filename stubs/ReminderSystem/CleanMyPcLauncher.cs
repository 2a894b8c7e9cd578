// Stand-in for the launcher of the suite's main program, which starts that program or signals the
// running one. The main program is not in the repository: nothing is shown and nothing is handed on.
namespace CleanMyPC.Common
{
    public static class CleanMyPcLauncher
    {
        /// <summary>
        /// Would open the main program's activation screen, telling it where the request came from.
        /// Returns false: there is no program to open.
        /// </summary>
        public static bool ActionShowActivation(string source)
        {
            return false;
        }

        /// <summary>
        /// Would hand the bytes just cleaned to the running main program, which adds them to its totals.
        /// </summary>
        public static void UpdateCleanedSize(string cleanedSize)
        {
        }
    }
}
