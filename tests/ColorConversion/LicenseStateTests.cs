using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Common.Activation;
using ElbeTor.AllaRo;
using ElbeTor.DalriTor.API;
using Microsoft.Win32;
using Tests.ElbeTor.Licence;
using Xunit;

namespace Tests.ColorConversion
{
    /// <summary>
    /// The licence state the program's pop-ups derive from the framework, with the refusing licence-server stand-in.
    /// </summary>
    [Collection("ElbeTor licence")]
    public class LicenseStateTests
    {
        private readonly LicenceFixture fixture;

        public LicenseStateTests(LicenceFixture fixture)
        {
            this.fixture = fixture;
            // Activation is sent to the fixture's server and checked with its public key.
            AllaRoSettings.ActivationURL = fixture.Server.Url;
            AllaRoSettings.PublicRSAKey = fixture.Server.PublicKeyPem;
        }

        /// <summary>
        /// Removing the folder and the DM registry key wipes any earlier trial, so each run starts
        /// a fresh one.
        /// </summary>
        private void ClearStore()
        {
            if (Directory.Exists(fixture.Folder))
                Directory.Delete(fixture.Folder, true);
            // With false, a key that is already gone does not throw.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\" + AllaRoSettings.ApplicationNameDirectory + "\\DM", false);
        }

        [Fact]
        public void WithoutALicenceTheProgramRunsInTrialUntilItEnds()
        {
            ClearStore();
            try
            {
                // A custom period of 3 lasts about three seconds here: 1 to 3 seconds remain at
                // first, and at 3.5 seconds the trial has ended.
                AllaRoSettings.TrialType = new TrialType { DMCustom = true, DMTrialPeriod = 3 };
                var started = Stopwatch.StartNew();
                TimeSpan remaining;
                var state = LicenseStateReader.Read(false, out remaining);
                Assert.Equal(LicenseState.TrialRunning, state);
                Assert.False(LicenseStateReader.HasEnded(state));
                Assert.InRange(remaining, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3));

                // A refused activation leaves the program in its trial.
                Assert.False(ActivationFramework.Current.Activate("abcdefg1234", "Ann", "ann@example.org", false).Success);
                Assert.Equal(LicenseState.TrialRunning, LicenseStateReader.Read(false, out remaining));

                // Time counts from before the first read, so the total wait is 3.5 seconds however
                // long activation took.
                var wait = TimeSpan.FromSeconds(3.5) - started.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
                state = LicenseStateReader.Read(false, out remaining);
                Assert.Equal(LicenseState.TrialEnded, state);
                Assert.Equal(TimeSpan.Zero, remaining);
                // Then, as with an expired licence, the program colours nothing.
                Assert.True(LicenseStateReader.HasEnded(state));
                Assert.True(LicenseStateReader.HasEnded(LicenseState.LicenseExpired));

                // Another trial type, or a simulated trial, does not start the trial again.
                AllaRoSettings.TrialType = new TrialType { DMTrialMonth = true };
                Assert.Equal(LicenseState.TrialEnded, LicenseStateReader.Read(true, out remaining));
            }
            finally
            {
                ClearStore();
                AllaRoSettings.TrialType = new TrialType();
            }
        }
    }
}
