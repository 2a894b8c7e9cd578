/*
 * Processor architecture; Unknown is 0, so an unassigned value reads Unknown.
 */
namespace ElbeTor.VelvoDor.SystemInfo
{
    enum Platform
    {
        Unknown,
        X86,
        X64,
    }
}
