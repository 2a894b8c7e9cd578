namespace SearchHelper.ExtensionModule.Finders
{
    /// <summary>
    /// ExtensionFinder sets Started in Find, and NotStarted when a search completes or is stopped.
    /// </summary>
    public enum FinderState
    {
        NotStarted,
        WillBeStarted,
        Started
    }
}
