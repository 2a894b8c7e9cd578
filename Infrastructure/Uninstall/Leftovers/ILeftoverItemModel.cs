namespace Alvario.Infrastructure.Uninstall.Leftovers
{
    /// <summary>
    /// A leftover file, folder, registry key or registry value of an uninstalled program.
    /// </summary>
    public interface ILeftoverItemModel
    {
        string Id { get; }

        string Path { get; }

        string ValueName { get; }

        bool HasValueName { get; }
    }
}
