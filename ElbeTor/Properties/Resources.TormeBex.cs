using System.Drawing;

namespace ElbeTor.Properties
{
    internal static partial class Resources
    {
        /// <summary>
        /// The update window's small logo. The image is not in the repository: a blank 24x24 placeholder.
        /// </summary>
        internal static Bitmap ElbeTor_BugReport_and_AutoUpdates_Mini_Logo_24px
        {
            get { return new Bitmap(24, 24); }
        }
    }
}
