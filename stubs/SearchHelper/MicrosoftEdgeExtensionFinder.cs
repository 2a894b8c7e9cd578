// Stand-in for the finder of Microsoft Edge's extensions, which has no code in the repository.
namespace SearchHelper.ExtensionModule.Finders
{
    public class MicrosoftEdgeExtensionFinder : StandInExtensionFinder
    {
    }
}
