namespace SearchHelper.ExtensionModule.Extensions
{
    /// <summary>
    /// Adds nothing to BaseOperaExtension; only the type marks it as Opera developer.
    /// </summary>
    public class OperaDeveloperExtension : BaseOperaExtension
    {
    }
}
