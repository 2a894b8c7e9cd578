using System;
using System.Runtime.Serialization;
using log4net;
using Alvario.Modules.Logging.Setup;

namespace Alvario.Modules.Logging.Loggers
{
    /// <summary>
    /// One shared log4net logger per component. Callers log inside their own catch blocks, so
    /// nothing here throws: when the setup fails (its names come from the hidden string table),
    /// Current still answers and the messages are dropped.
    /// </summary>
    public abstract class LoggerBase<T> where T : LoggerBase<T>, new()
    {
        private static readonly Lazy<T> current = new Lazy<T>(Create);

        private readonly ILog log;

        protected LoggerBase(string loggerName)
        {
            try
            {
                LoggerSetup.Setup(loggerName);
                log = LogManager.GetLogger(loggerName);
            }
            catch
            {
                log = null;
            }
        }

        public static T Current => current.Value;

        public void LogInfo(string message)
        {
            try
            {
                log?.Info(message);
            }
            catch
            {
            }
        }

        public void LogError(string message, Exception exception)
        {
            try
            {
                log?.Error(message, exception);
            }
            catch
            {
            }
        }

        private static T Create()
        {
            try
            {
                return new T();
            }
            catch
            {
                // The derived constructor reads its logger name before the base constructor runs;
                // when that read fails, a logger without a log4net logger is handed out instead.
                return (T)FormatterServices.GetUninitializedObject(typeof(T));
            }
        }
    }
}
