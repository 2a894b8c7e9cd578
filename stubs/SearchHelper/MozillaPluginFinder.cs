// Stand-in for the finder of the Mozilla browsers' add-ons and plug-ins, which has no code in the repository.
namespace SearchHelper.ExtensionModule.Finders
{
    public class MozillaPluginFinder : StandInExtensionFinder
    {
    }
}
