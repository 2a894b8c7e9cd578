namespace SearchHelper.PrivacyFinder.PrivacyPath
{
    /// <summary>
    /// A path, or a path pattern with "*" segments, and how it is searched.
    /// </summary>
    public class InfoPath
    {
        public InfoPathType Type { get; }
        public string Pattern { get; }
        public InfoPath Parent { get; }

        public InfoPath(InfoPathType type, string pattern, InfoPath parent = null)
        {
            Type = type;
            Pattern = pattern;
            Parent = parent;
        }
    }

    public enum InfoPathType
    {
        FileDirect,
        FileRecursive,
        Directory
    }
}
