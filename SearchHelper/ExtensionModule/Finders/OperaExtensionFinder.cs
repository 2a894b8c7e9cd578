using Common.Helpers.UninstallList;
using SearchHelper.ExtensionModule.Extensions;

namespace SearchHelper.ExtensionModule.Finders
{
    public class OperaExtensionFinder : BaseOperaExtensionFinder<OperaExtension>
    {
        /// <summary>
        /// Same base as the developer finder, with the stable names and BrowserName.
        /// </summary>
        public OperaExtensionFinder() : base("Opera Stable", "Opera", BrowserName.Opera)
        {
        }
    }
}
