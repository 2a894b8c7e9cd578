namespace Alvario.Common.Uninstall.Data
{
    /// <summary>
    /// The stored trace of one installed program. Each field is Base64 of a 4-byte length prefix
    /// and GZip data (StringCompressor), holding Base64 of UTF-8 JSON.
    /// </summary>
    public class ApplicationDataEntity
    {
        public string FileOrFolderItemsData { get; set; }

        public string RegestryItemsData { get; set; }
    }
}
