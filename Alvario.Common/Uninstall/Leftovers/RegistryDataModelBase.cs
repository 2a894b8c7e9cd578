namespace Alvario.Common.Uninstall.Leftovers
{
    /// <summary>
    /// One traced registry key (Value null) or value of a key.
    /// </summary>
    public class RegistryDataModelBase
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
