using Unity;

namespace Alvario.Infrastructure.Interfaces
{
    /// <summary>
    /// A module adds its own registrations to the shared Unity container.
    /// </summary>
    public interface IModule
    {
        void Register(IUnityContainer container);
    }
}
