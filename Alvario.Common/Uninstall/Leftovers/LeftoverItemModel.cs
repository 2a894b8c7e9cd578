using Alvario.Infrastructure.Uninstall.Leftovers;

namespace Alvario.Common.Uninstall.Leftovers
{
    /// <summary>
    /// A leftover file, folder, registry key or value. Items with the same path and value name,
    /// ignoring case as Windows does, have the same Id.
    /// </summary>
    public class LeftoverItemModel : ILeftoverItemModel
    {
        public LeftoverItemModel(string name, string path, bool hasValueName)
        {
            Name = name;
            Path = path;
            HasValueName = hasValueName;
        }

        public LeftoverItemModel(string name, string path, string valueName)
        {
            Name = name;
            Path = path;
            ValueName = valueName;
            HasValueName = !string.IsNullOrEmpty(valueName);
        }

        public string Id
        {
            get { return (ValueName == null ? Path : Path + "|" + ValueName).ToLowerInvariant(); }
        }

        public string Name { get; }

        public string Path { get; }

        public string ValueName { get; }

        public bool HasValueName { get; }
    }
}
