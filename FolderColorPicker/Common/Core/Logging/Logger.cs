namespace Common.Core.Logging
{
    /// <summary>
    /// The program-wide log; lines go to the current logger and are dropped while there is none.
    /// </summary>
    public static class Logger
    {
        public static ILogger Current { get; set; }

        public static void Log(string message)
        {
            var logger = Current;
            if (logger != null)
                logger.Log(message);
        }
    }
}
