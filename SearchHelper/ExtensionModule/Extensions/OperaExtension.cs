namespace SearchHelper.ExtensionModule.Extensions
{
    /// <summary>
    /// Adds nothing to BaseOperaExtension; only the type marks it as Opera.
    /// </summary>
    public class OperaExtension : BaseOperaExtension
    {
    }
}
