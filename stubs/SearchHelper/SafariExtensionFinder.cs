// Stand-in for the finder of Safari's extensions, which has no code in the repository.
namespace SearchHelper.ExtensionModule.Finders
{
    public class SafariExtensionFinder : StandInExtensionFinder
    {
    }
}
