/*
 * Holds one log message with its type and originating module.
 */
namespace ElbeTor.VelvoDor.Logging
{
    class LogEntry
    {
        public LogMessageType LogType
        {
            get;
            set;
        }
        public string Message
        {
            get;
            set;
        }
        public string Module
        {
            get;
            set;
        }
    }
}
