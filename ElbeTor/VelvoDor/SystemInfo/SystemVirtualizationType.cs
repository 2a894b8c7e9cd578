/*
 * Names the detected virtualization product; None is 0, the default when unassigned.
 */
using ElbeTor.VelvoDor.Logging;
using System.Management;

namespace ElbeTor.VelvoDor.SystemInfo
{
    enum SystemVirtualizationType
    {
        None,
        Parallels,
        VirtualBox,
        VMWare,
        MicrosoftVirtualPC,
    }
}
