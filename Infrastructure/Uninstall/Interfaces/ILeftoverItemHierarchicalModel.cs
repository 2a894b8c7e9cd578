namespace Alvario.Infrastructure.Uninstall.Interfaces
{
    /// <summary>
    /// Marker interface with no members, used only as a type.
    /// </summary>
    public interface ILeftoverItemHierarchicalModel
    {
    }
}
