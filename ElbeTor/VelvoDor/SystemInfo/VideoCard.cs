/*
 * Holds a video card's display name and memory size as plain settable properties.
 */
namespace ElbeTor.VelvoDor.SystemInfo
{
    internal class VideoCard
    {
        internal string VideoCardName { get; set; }

        internal int VideoMemorySize { get; set; }
    }
}
