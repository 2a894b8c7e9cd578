namespace Alvario.Infrastructure.Interfaces
{
    /// <summary>
    /// Registered by the logging module; nothing in the repository calls a member of it.
    /// </summary>
    public interface IMyComputerLogger
    {
    }
}
