using Common.Helpers.UninstallList;
using SearchHelper.ExtensionModule.Extensions;

namespace SearchHelper.ExtensionModule.Finders
{
    public class OperaDeveloperExtensionFinder : BaseOperaExtensionFinder<OperaDeveloperExtension>
    {
        /// <summary>
        /// Differs from the stable finder only in the names and BrowserName passed to the base.
        /// </summary>
        public OperaDeveloperExtensionFinder() : base("Opera Developer", "Opera Developer", BrowserName.OperaDeveloper)
        {
        }
    }
}
