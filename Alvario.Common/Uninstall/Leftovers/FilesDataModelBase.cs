namespace Alvario.Common.Uninstall.Leftovers
{
    /// <summary>
    /// One traced file or folder; the path may start with a folder alias such as {APPLICATIONDATA}.
    /// </summary>
    public class FilesDataModelBase
    {
        public string CutItemPath { get; set; }
    }
}
