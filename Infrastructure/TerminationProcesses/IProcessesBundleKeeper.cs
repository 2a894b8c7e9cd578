using System.Threading.Tasks;

namespace Alvario.Infrastructure.TerminationProcesses
{
    /// <summary>
    /// One bundle of running processes that must close.
    /// </summary>
    public interface IProcessesBundleKeeper
    {
        /// <summary>
        /// Closes the bundle's processes; false when they could not be closed.
        /// </summary>
        Task<bool> ForceQuit();

        Task Skip();
    }
}
