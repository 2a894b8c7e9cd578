using Alvario.Modules.Logging.Result;

namespace Alvario.Modules.Logging.Interfaces
{
    /// <summary>
    /// One source of log files: where its logs are and which of them to collect.
    /// </summary>
    public interface ILogManager
    {
        LogsResult GetLogFiles(string strPathToLog, int maxSize = 26214400);

        string GetLogPath(string path = "");
    }
}
