// Stand-in for the finder of Internet Explorer's plug-ins (add-ons), which has no code in the repository.
namespace SearchHelper.ExtensionModule.Finders
{
    public class IePluginFinder : StandInExtensionFinder
    {
    }
}
