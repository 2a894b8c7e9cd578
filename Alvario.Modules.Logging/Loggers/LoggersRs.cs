/*
 * A logger bound to LoggerSetup.RsLogger by passing that name to LoggerBase.
 */
using Alvario.Modules.Logging.Setup;

namespace Alvario.Modules.Logging.Loggers
{
    public class LoggersRs : LoggerBase<LoggersRs>
    {
        public LoggersRs() 
            : base(LoggerSetup.RsLogger)
        {
        }
    }
}
