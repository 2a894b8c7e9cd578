// Stand-in for the suite's licence state. The licence and its server are not in the repository, so
// the product is never activated here.
namespace CleanMyPC.Common
{
    public static class ActivationApp
    {
        public static bool IsActivated
        {
            get { return false; }
        }
    }
}
