namespace SearchHelper.ExtensionModule.Finders
{
    /// <summary>
    /// A program that must be closed before its extensions are scanned or removed.
    /// </summary>
    public class ExtensionHolder
    {
        public string Name { get; set; }
        public string ProcessName { get; set; }
        public string InstallLocation { get; set; }
    }
}
