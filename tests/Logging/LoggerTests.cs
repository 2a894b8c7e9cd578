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
            // The logger names come from the hidden string table, which is not in the repository.
            Assert.Throws<TypeInitializationException>(() => Alvario.Modules.Logging.Setup.LoggerSetup.WsLogger);

            LoggersWs.Current.LogInfo("info");
            LoggersRs.Current.LogError("error", new InvalidOperationException("boom"));
        }
    }
}
