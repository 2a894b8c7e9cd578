namespace Alvario.Common.Uninstall.Leftovers
{
    /// <summary>
    /// Labels of the leftovers list.
    /// </summary>
    public static class LeftoversListingStrings
    {
        /// <summary>
        /// The label of a key's unnamed default value.
        /// </summary>
        public static string Default
        {
            get { return "(Default)"; }
        }
    }
}
