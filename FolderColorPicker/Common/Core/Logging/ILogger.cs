namespace Common.Core.Logging
{
    /// <summary>
    /// A destination for log lines.
    /// </summary>
    public interface ILogger
    {
        void Log(string message);
    }
}
