using Alvario.Infrastructure.Interfaces;

namespace Alvario.Modules.Logging.Loggers
{
    /// <summary>
    /// The logger that the module registers for IMyComputerLogger; nothing in the repository calls
    /// it.
    /// </summary>
    public class MyComputerLogger : IMyComputerLogger
    {
    }
}
