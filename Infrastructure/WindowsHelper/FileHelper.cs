using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Alvario.Infrastructure.WindowsHelper
{
    public static class FileHelper
    {
        /// <summary>
        /// Gives every user full control of the file, so other accounts can write or delete it.
        /// </summary>
        public static void GrantFileAcess(string path)
        {
            var security = File.GetAccessControl(path);
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                FileSystemRights.FullControl, AccessControlType.Allow));
            File.SetAccessControl(path, security);
        }
    }
}
