namespace Alvario.Common.RegistryUtilities
{
    public static class RegistryStrings
    {
        /// <summary>
        /// The registry's name of a key's default value.
        /// </summary>
        public const string DefaultValueName = "";
    }
}
