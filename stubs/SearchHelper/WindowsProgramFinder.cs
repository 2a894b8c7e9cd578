// Stand-in for the finder of installed Windows programs that act as browser add-ons, which has no code in the repository.
namespace SearchHelper.ExtensionModule.Finders
{
    public class WindowsProgramFinder : StandInExtensionFinder
    {
    }
}
