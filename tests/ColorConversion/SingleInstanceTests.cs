using System;
using System.Collections.Generic;
using System.Threading;
using ColorConversion;
using Common.Core.WCFHelpers;
using Common.WinInterop.SingleInstance;
using Xunit;

namespace Tests.ColorConversion
{
    public class SingleInstanceTests
    {
        /// <summary>
        /// Runs as first instance until Stop is set, and records the arguments a later start hands
        /// over.
        /// </summary>
        private sealed class Program : SingleInstanceProgramBase
        {
            private readonly string id;

            public readonly ManualResetEventSlim Started = new ManualResetEventSlim();

            public readonly ManualResetEventSlim Stop = new ManualResetEventSlim();

            public readonly ManualResetEventSlim Arrived = new ManualResetEventSlim();

            public string[] ArrivedArgs;

            public Program(string id)
            {
                this.id = id;
            }

            /// <summary>
            /// The setters are empty because the id is fixed by the constructor.
            /// </summary>
            public override string ProgramId { get { return id; } set { } }

            public override string OtherProcessesExecutionLockingSemaphoreName { get { return id + "Semaphore"; } set { } }

            public override string ForceFirstInstanceCommandLineArgument { get { return "/restart"; } }

            public override int RunFirstInstance(List<string> argsList)
            {
                Started.Set();
                // The wait is capped at 20 seconds so a failed test cannot hang.
                Stop.Wait(TimeSpan.FromSeconds(20));
                return 1;
            }

            public override int RunSecondInstance(List<string> argsList)
            {
                return GetStandardSuccessExitCode();
            }

            /// <summary>
            /// The endpoint is derived from the process id passed in.
            /// </summary>
            public override WCFUriBase GetSingleInstanceWcfUri(int processId)
            {
                return SingleInstanceUri.CreateForProcess(processId.ToString());
            }

            public override void OnExternalArgumentsArrived(string[] args)
            {
                ArrivedArgs = args;
                Arrived.Set();
            }
        }

        private static Thread StartFirst(Program first)
        {
            var thread = new Thread(() => first.Run(new string[0]));
            thread.Start();
            // Run blocks, so the first instance runs on its own thread, and the test goes on only
            // once it has started.
            Assert.True(first.Started.Wait(TimeSpan.FromSeconds(20)));
            return thread;
        }

        [Fact]
        public void SecondInstanceHandsItsArgumentsToTheFirstAndEnds()
        {
            var id = "Tests" + Guid.NewGuid().ToString("N");
            var first = new Program(id);
            var thread = StartFirst(first);

            var second = new Program(id);
            // The second instance returns the standard success code, 0, without ever running as
            // first instance.
            Assert.Equal(0, second.Run(new[] { "/c:Red", "/tmp/some folder" }));
            Assert.False(second.Started.IsSet);
            Assert.True(first.Arrived.Wait(TimeSpan.FromSeconds(20)));
            first.Stop.Set();
            Assert.True(thread.Join(TimeSpan.FromSeconds(20)));
            Assert.Equal(new[] { "/c:Red", "/tmp/some folder" }, first.ArrivedArgs);

            // With the first instance gone, the next start is the first instance again.
            var third = new Program(id);
            // Stop is set beforehand so the third instance returns 1 at once.
            third.Stop.Set();
            Assert.Equal(1, third.Run(new string[0]));
        }

        [Fact]
        public void RestartArgumentForcesAFirstInstance()
        {
            var id = "Tests" + Guid.NewGuid().ToString("N");
            var first = new Program(id);
            var thread = StartFirst(first);

            var restarted = new Program(id);
            restarted.Stop.Set();
            // /restart makes this a first instance even while another runs, and nothing is handed
            // to the running one.
            Assert.Equal(1, restarted.Run(new[] { "/restart", "/tmp" }));
            Assert.Null(first.ArrivedArgs);
            first.Stop.Set();
            Assert.True(thread.Join(TimeSpan.FromSeconds(20)));
        }
    }
}
