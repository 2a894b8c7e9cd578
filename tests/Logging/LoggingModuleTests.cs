using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Alvario.Infrastructure;
using Alvario.Infrastructure.AnalyticsEvents;
using Alvario.Infrastructure.Interfaces;
using Alvario.Modules.Logging;
using Alvario.Modules.Logging.Helper;
using Unity;
using Xunit;

namespace Tests.Logging
{
    public class LoggingModuleTests
    {
        /// <summary>
        /// Stub settings: GA and DataHub logging are on and Mixpanel is off, which is why the
        /// Mixpanel call below leaves no entry.
        /// </summary>
        class DebugMode : IDebugModeOperation
        {
            public bool IsDebugMode { get; set; }
            public bool LoadIsEnableGaLog => true;
            public bool LoadIsEnableDataHubLog => true;
            public bool LoadIsEnableMixpanelLog => false;
        }

        enum Plan
        {
            [Description("free plan")] Free,
            Paid
        }

        /// <summary>
        /// Builds the module in a fresh container, so every call gets its own instance and
        /// settings.
        /// </summary>
        static ILoggingOperation Start(bool debug)
        {
            var container = new UnityContainer();
            new LoggingModule().Register(container);
            // Registered after the module, so this instance wins over any registration the module
            // made for the interface.
            container.RegisterInstance<IDebugModeOperation>(new DebugMode { IsDebugMode = debug });
            var operation = container.Resolve<ILoggingOperation>();
            // The operation must resolve as a single instance; Initialize and Run are reached only
            // through IController.
            Assert.Same(operation, container.Resolve<ILoggingOperation>());
            ((IController)operation).Initialize();
            ((IController)operation).Run();
            return operation;
        }

        [Fact]
        public void InDebugModeTheModuleWritesDiagnosticsToTheEventLog()
        {
            // Mono keeps its event logs in files under this folder.
            var store = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // A new store per run keeps entries from earlier runs out of the exact list compared
            // below.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + store);
            try
            {
                // An instance started outside debug mode writes nothing: its message is absent
                // from the expected entries.
                Start(false).LoggingInfo("not in debug mode");

                var operation = Start(true);
                operation.LoggingInfo("info");
                operation.LoggingException(new Exception("outer", new Exception("inner")));
                operation.LoggingGataHub(new AnalyticsEvent { Hit = HitType.Screenview, Screens = ScreensAnalytics.MainScreen }, "hub");
                operation.LoggingMixPanel(new AnalyticsEvent { MixpanelEvent = MixpanelEventAnalytics.Track }, "off");

                // The exception entry lists the innermost message first, each line prefixed
                // "Message -> ".
                var entries = new EventLog(Constants.StrMessageAlvarioLogEvent).Entries.Cast<EventLogEntry>().Select(e => e.Source + ": " + e.Message + " " + e.EntryType);
                Assert.Equal(new[]
                {
                    "Alvario Info: info Information",
                    "Alvario Exception: Message -> inner" + Environment.NewLine + "Message -> outer" + Environment.NewLine + " Error",
                    "Alvario DataHub: Screenview - MainScreen" + Environment.NewLine + "hub Information"
                }, entries);
            }
            finally
            {
                // Cleared so later tests use the default event log again.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                if (Directory.Exists(store)) Directory.Delete(store, true);
            }
        }

        /// <summary>
        /// This test only requires that starting and logging throw nothing when the sources cannot
        /// be created.
        /// </summary>
        [Fact]
        public void InDebugModeAnEventLogThatCannotTakeTheSourcesLeavesTheModuleRunningWithoutLogging()
        {
            // The store sits below a plain file, so no event source can be created there, as for
            // a user without administrator rights.
            var file = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(file, "store"));
            try
            {
                var operation = Start(true);
                operation.LoggingInfo("info");
                operation.LoggingException(new Exception("outer"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                File.Delete(file);
            }
        }

        [Fact]
        public void EnumValuesGoToTheirDescriptionTextAndBack()
        {
            Assert.Equal("free plan", EnumUtils.StringValueOf(Plan.Free));
            Assert.Equal("Paid", EnumUtils.StringValueOf(Plan.Paid));
            Assert.Equal(Plan.Free, EnumUtils.EnumValueOf("free plan", typeof(Plan)));
            Assert.Throws<ArgumentException>(() => EnumUtils.EnumValueOf("Free", typeof(Plan)));
        }
    }
}
