/*
 * Lists Windows client and server releases from NT 3.51 up to Windows 10, with Unknown first.
 */
using System.Windows;

namespace ElbeTor.VelvoDor.SystemInfo
{
    enum ReadableOSVersionEnum
    {
        /// <summary>
        /// Values follow declaration order, so inserting a member renumbers every member after it.
        /// </summary>
        Unknown,
        WindowsNT3_51,
        WindowsNT4_0,
        WindowsNT4_0Server,
        Windows95,
        Windows95OSR2,
        Windows98,
        Windows98SecondEdition,
        WindowsMe,
        Windows2000,
        WindowsXP,
        WindowsServer2003,
        WindowsVista,
        WindowsServer2008,
        WindowsSeven,
        WindowsServer2008R2,
        WindowsEight,
        WindowsEightServer,
        WindowsTen,
        WindowsTenServer
    }
}
