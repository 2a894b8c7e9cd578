/*
 * Extension subtype with no members of its own, one per gadget folder GadgetFinder reports.
 */
using Microsoft.Win32;

namespace SearchHelper.ExtensionModule
{
    public class Gadget : Extension
    {
        public Gadget()
        {
        }
    }
}
