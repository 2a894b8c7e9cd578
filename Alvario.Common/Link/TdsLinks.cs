namespace Alvario.Common.Link
{
    /// <summary>
    /// Links the suite opens in the browser. The campaign page's address is not in the repository:
    /// the host sets it.
    /// </summary>
    public static class TdsLinks
    {
        public static string ZenmeLioAnniversaryLink { get; set; } = string.Empty;

        public static string GetZenmeLioAnniversaryLink()
        {
            return ZenmeLioAnniversaryLink;
        }
    }
}
