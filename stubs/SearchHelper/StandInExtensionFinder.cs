// Stand-in: the common part of the finders that have no code in the repository (Edge, IE
// plug-ins, Mozilla, Safari, Windows programs). It finds nothing, has no holder program to
// close and removes nothing; it only reports that it is done, as the manager expects.
namespace SearchHelper.ExtensionModule.Finders
{
    public abstract class StandInExtensionFinder : ExtensionFinder
    {
        public override ExtensionHolder GetHolderProgram()
        {
            return null;
        }

        public override void Find()
        {
            base.Find();
            InvokeSearchComplete();
        }

        public override void Clean()
        {
            base.Clean();
            InvokeCleanComplete();
        }
    }
}
