using Alvario.Modules.Logging.Setup;

namespace Alvario.Modules.Logging.Loggers
{
    /// <summary>
    /// Logger bound to the Ws log4net logger name.
    /// </summary>
    public class LoggersWs : LoggerBase<LoggersWs>
    {
        public LoggersWs() 
            : base(LoggerSetup.WsLogger)
        {
        }
    }
}
