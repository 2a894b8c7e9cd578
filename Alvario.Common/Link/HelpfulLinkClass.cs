using System.Diagnostics;

namespace Alvario.Common.Link
{
    public static class HelpfulLinkClass
    {
        /// <summary>
        /// Opens the link with the shell (the default browser); a failure to open it is ignored.
        /// </summary>
        public static void SafeStartBrowserLink(string link)
        {
            try
            {
                Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
            }
            catch
            {
            }
        }
    }
}
