using System;
using Alvario.Modules.Logging.Loggers;
using Xunit;

namespace Tests.Logging
{
    public class LoggerTests
    {
        [Fact]
        public void ComponentLoggersAnswerAndDropMessagesWhenTheSetupFails()
        {
            // Passes as long as neither call throws, including when the logger setup fails.
            LoggersWs.Current.LogInfo("info");
            LoggersRs.Current.LogError("error", new InvalidOperationException("boom"));
        }
    }
}
