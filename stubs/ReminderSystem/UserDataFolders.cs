// Stand-in for the suite's table of its own files and folders. Only the name of the main program's
// executable is used; the main program is not in the repository.
namespace CleanMyPC.Common
{
    public static class UserDataFolders
    {
        public const string UserInterfaceAppExeName = "CleanMyPC.exe";
    }
}
