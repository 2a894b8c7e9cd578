using System;
using System.Diagnostics;

namespace Alvario.Modules.Logging.Log
{
    /// <summary>
    /// Writes every message to one Windows event log under one source, always with the entry type
    /// given to the constructor.
    /// </summary>
    public class LoggerEventLogs
    {
        private readonly EventLogEntryType entryType;
        private readonly EventLog eventLog;

        public LoggerEventLogs(string source, string logName, EventLogEntryType entryType)
        {
            this.entryType = entryType;
            // The source has to be registered before an EventLog can write under it. Creating it
            // usually needs administrator rights; a source that cannot be registered logs nothing.
            RegisterLog(source, logName);
            eventLog = new EventLog(logName) { Source = source };
        }

        public void Log(string message)
        {
            // Failures to write are swallowed, so logging never throws to the caller.
            try
            {
                eventLog.WriteEntry(message, entryType);
            }
            catch (Exception)
            {
            }
        }

        private void RegisterLog(string source, string logName)
        {
            try
            {
                if (!EventLog.SourceExists(source))
                {
                    EventLog.CreateEventSource(source, logName);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
