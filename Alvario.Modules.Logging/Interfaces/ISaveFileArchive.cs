using System.Collections.Generic;
using System.IO;
using Alvario.Modules.Logging.Result;

namespace Alvario.Modules.Logging.Interfaces
{
    public interface ISaveFileArchive
    {
        /// <summary>
        /// Returns the archive path in Path and whether it was written in Result.
        /// </summary>
        ZipWithLogsResult SaveToZip(string strPathToSave, string strFileName, List<FileInfo> logList);
    }
}
