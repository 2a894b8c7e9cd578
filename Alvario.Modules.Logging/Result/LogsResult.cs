/*
 * OutLogs is a list reference, so every copy of this struct shares the same list.
 */
using System.Collections.Generic;
using System.IO;

namespace Alvario.Modules.Logging.Result
{
    public struct LogsResult
    {
        public bool Result;
        public List<FileInfo> OutLogs;

        public LogsResult(bool result, List<FileInfo> outLogs)
        {
            Result = result;
            OutLogs = outLogs;
        }
    }
}
