using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using ElbeTor.AllaRo;
using ElbeTor.DalriTor.API;
using ElbeTor.DalriTor.Localization;
using ElbeTor.DMTracking.API;
using ElbeTor.DalriTor.UI.Localization;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Stubs.Licence;
using Xunit;

namespace Tests.ElbeTor.Licence
{
    /// <summary>
    /// Framework settings as a host sets them, an empty store, and the refusing licence-server
    /// stand-in behind the activation URL.
    /// </summary>
    public sealed class LicenceFixture : IDisposable
    {
        public LicenceFixture()
        {
            AllaRoSettings.CompanyName = "ElbeTor Licence Tests";
            AllaRoSettings.ApplicationName = "Licence Tests";
            AllaRoSettings.ApplicationBundleId = "tests.licence";
            AllaRoSettings.ApplicationVersion = "1.0.0.0";
            AllaRoSettings.Localization = "en";
            // The path is built from CompanyName and ApplicationNameDirectory, so those settings
            // must be set above before this line runs.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                AllaRoSettings.CompanyName, AllaRoSettings.ApplicationNameDirectory, "DM");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Folder = folder;
            // Passing false means a missing subtree is not an error, so a first run on a clean
            // machine does not throw.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\" + AllaRoSettings.ApplicationNameDirectory + "\\DM", false);
            Server = new LicenceServer();
            AllaRoSettings.ActivationURL = Server.Url;
            AllaRoSettings.PublicRSAKey = Server.PublicKeyPem;
        }

        public LicenceServer Server { get; private set; }

        /// <summary>Where the ValueStore and licence files are kept.</summary>
        public string Folder { get; private set; }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// The settings are static, so every test that touches them shares this one collection. xUnit
    /// does not run tests in the same collection in parallel.
    /// </summary>
    [CollectionDefinition("ElbeTor licence")]
    public class LicenceCollection : ICollectionFixture<LicenceFixture>
    {
    }

    [Collection("ElbeTor licence")]
    public class LicenceTests
    {
        private readonly LicenceFixture fixture;

        /// <summary>
        /// xUnit builds a new instance for each test. Resetting these here undoes what an earlier
        /// test changed, such as the key and URL swapped in
        /// ReplyWithAnotherSignatureOrNoServerFails.
        /// </summary>
        public LicenceTests(LicenceFixture fixture)
        {
            this.fixture = fixture;
            AllaRoSettings.Localization = "en";
            AllaRoSettings.ActivationURL = fixture.Server.Url;
            AllaRoSettings.PublicRSAKey = fixture.Server.PublicKeyPem;
        }

        /// <summary>
        /// The `as` cast yields null when the delegate has another signature, so a wrong type fails
        /// here rather than at the call.
        /// </summary>
        private static T Service<T>(int id) where T : class
        {
            var service = ActivationFramework.Current.FindDelegate(id) as T;
            Assert.NotNull(service);
            return service;
        }

        [Fact]
        public void SettingsAreCleanedAndValidated()
        {
            AllaRoSettings.Localization = "zh_CN";
            Assert.Equal("zh_CN", AllaRoSettings.Localization);
            AllaRoSettings.Localization = "de_AT";
            // "EN" is rejected and the earlier value "de_AT" is kept.
            Assert.Throws<ApplicationException>(() => AllaRoSettings.Localization = "EN");
            Assert.Equal("de_AT", AllaRoSettings.Localization);
            Assert.Throws<ApplicationException>(() => AllaRoSettings.ApplicationVersion = "abc");
            Assert.Equal("1.0.0.0", AllaRoSettings.ApplicationVersion);

            var trial = new TrialType { DMCustom = true, DMTrialPeriod = 3600 };
            // Choosing the week clears DMCustom but keeps the period. Setting DMCustom again
            // resets the period to 0.
            trial.DMTrialWeek = true;
            Assert.False(trial.DMCustom);
            Assert.Equal(3600, trial.DMTrialPeriod);
            trial.DMCustom = true;
            Assert.Equal(0, trial.DMTrialPeriod);
        }

        [Fact]
        public void KeysArePreparedAndChecked()
        {
            var framework = ActivationFramework.Current;
            // Spaces and dashes are dropped, the key is lower-cased, and i and l are left out: "
            // ABCD-EFGH-IJKL " becomes "abcdefghjk".
            Assert.Equal("abcdefghjk", framework.PrepareKey(" ABCD-EFGH-IJKL "));
            Assert.True(framework.IsKeyValid(framework.PrepareKey("12ab-34cd-56ef")));
            Assert.True(framework.IsKeyValid("ABCDEFG-1234"));
            Assert.False(framework.IsKeyValid("AB-CDEFGHIJ"));
            Assert.False(framework.IsKeyValid("abc123"));
            Assert.False(framework.IsAdditionalInfoNeeded("ABCDE-12"));
            Assert.True(framework.IsAdditionalInfoNeeded("ABCD-1234"));
            Assert.False(framework.IsRunUsingURLSchema());
            // Not started through the URL scheme, so no key comes from it.
            Assert.Equal(string.Empty, framework.GetKeyFromURLSchema());
        }

        [Fact]
        public void DispatcherHandsOutTypedServices()
        {
            // These expectations assume an empty store: no activation, no subscription, no user
            // name and no store link while StoreURL is unset.
            Assert.Equal(0, Service<Func<int>>(DelegateType.IsActivated)());
            Assert.Equal(0, Service<Func<int>>(DelegateType.HasSubscription)());
            Assert.Null(Service<Func<int, object>>(DelegateType.LicenseInformation)((int)LicenseInformationKeys.UserNameKey));
            Assert.Null(Service<Func<string>>(DelegateType.GetStoreLink)());
            // StoreURL is static, so it is put back to null in finally for the other tests.
            AllaRoSettings.StoreURL = "http://127.0.0.1/buy?product=tests";
            try
            {
                var link = Service<Func<string>>(DelegateType.GetStoreLink)();
                // The configured query is kept, and the framework's own parameters follow after
                // "&".
                Assert.StartsWith("http://127.0.0.1/buy?product=tests&", link);
                Assert.Contains("version=1.0.0.0", link);
            }
            finally
            {
                AllaRoSettings.StoreURL = null;
            }
            Assert.False(ActivationFramework.Current.GetLicenseInformation(LicenseInformationKeys.ExpirationDateKey).Success);

            // A licence file that is not the store's own reads as no licence.
            Directory.CreateDirectory(fixture.Folder);
            // The file has the store's layout but a hash that does not match. It is deleted
            // afterwards so later tests see no licence file.
            File.WriteAllText(Path.Combine(fixture.Folder, "license.xml"), "<LicenseStoreData><Version>2</Version><Hash>00</Hash><Data>AAAA</Data></LicenseStoreData>");
            try
            {
                Assert.Equal(0, Service<Func<int>>(DelegateType.IsActivated)());
                Assert.False(ActivationFramework.Current.GetLicenseInformation(LicenseInformationKeys.UserNameKey).Success);
            }
            finally
            {
                File.Delete(Path.Combine(fixture.Folder, "license.xml"));
            }
        }

        [Fact]
        public void ActivationIsRefusedByTheServer()
        {
            var result = ActivationFramework.Current.Activate("abcdefg1234", "John", "j@x.y", true);

            Assert.False(result.Success);
            Assert.Equal(ServerErrorTypes.WrongActivationNumber, result.ServerErrorType);
            Assert.Equal("Activation refused: WrongActivationNumber", result.Error);
            // The key reaches the server as passed.
            Assert.Equal("abcdefg1234", fixture.Server.LastKey);
            Assert.Equal(0, Service<Func<int>>(DelegateType.IsActivated)());
        }

        [Fact]
        public void DeactivationWithoutLicenceIsRefusedByTheServer()
        {
            var address = Service<Func<long>>(DelegateType.Deactivate)();
            // The delegate returns the address of an ActivationResult, which is read back with
            // PtrToStructure.
            var result = (ActivationResult)Marshal.PtrToStructure(new IntPtr(address), typeof(ActivationResult));

            Assert.False(result.Success);
            Assert.Equal(ErrorTypes.FailedToDeactivate, result.ErrorType);
            Assert.Equal(ServerErrorTypes.LicenseWasDeactivated, result.ServerErrorType);
        }

        [Fact]
        public void ReplyWithAnotherSignatureOrNoServerFails()
        {
            using (var other = new LicenceServer())
            {
                // Replies still come from the fixture server but are checked against another key.
                // That gives ValidationError with an Unknown server error.
                AllaRoSettings.PublicRSAKey = other.PublicKeyPem;
                var forged = ActivationFramework.Current.Activate("abcdefg1234", "", "", false);
                Assert.False(forged.Success);
                Assert.Equal(ErrorTypes.ValidationError, forged.ErrorType);
                Assert.Equal(ServerErrorTypes.Unknown, forged.ServerErrorType);

                // Nothing listens on loopback port 1, so the connection fails at once. "de" shows
                // the error text follows Localization. Both settings are reset by the constructor
                // of the next test.
                AllaRoSettings.ActivationURL = "http://127.0.0.1:1/activate/";
                AllaRoSettings.Localization = "de";
                var offline = ActivationFramework.Current.Activate("abcdefg1234", "", "", false);
                Assert.False(offline.Success);
                Assert.Equal(ErrorTypes.ConnectionDoesNotExist, offline.ErrorType);
                Assert.Equal("Für die Registrierung ist eine Internetverbindung erforderlich.", offline.Error);
            }
        }

        [Fact]
        public void StoreSavesLoadsAndIncrements()
        {
            Assert.True(Service<Func<string, string, bool>>(DelegateType.AddToStoreValue)("tests_value", "abc"));
            Assert.Equal(Tuple.Create("tests_value", "abc"), Service<Func<string, Tuple<string, string>>>(DelegateType.GetStoreValue)("tests_value"));
            // A missing key reads as ("Empty", "Empty"), not null.
            Assert.Equal(Tuple.Create("Empty", "Empty"), Service<Func<string, Tuple<string, string>>>(DelegateType.GetStoreValue)("tests_missing"));

            // A tampered file copy is restored from the registry copy.
            string file;
            // The store names each value's file by the GUID of the MD5 of the UTF-16 name. The
            // check below that the file was rewritten confirms this is the right file.
            using (var md5 = MD5.Create())
                file = Path.Combine(fixture.Folder, new Guid(md5.ComputeHash(Encoding.Unicode.GetBytes("tests_value"))).ToString());
            // 512 zero bytes corrupt the file. The read must still return "abc" and restore the
            // file from the registry copy.
            File.WriteAllBytes(file, new byte[512]);
            Assert.Equal(Tuple.Create("tests_value", "abc"), Service<Func<string, Tuple<string, string>>>(DelegateType.GetStoreValue)("tests_value"));
            Assert.NotEqual(new byte[512], File.ReadAllBytes(file));

            var increment = Service<Func<string, int, Tuple<string, int>>>(DelegateType.AddToStoreOrIncrementValue);
            // The first call stores the amount and later calls add to it: 5, then 5 + 2 = 7.
            Assert.Equal(Tuple.Create("tests_counter", 5), increment("tests_counter", 5));
            Assert.Equal(Tuple.Create("tests_counter", 7), increment("tests_counter", 2));
            // A value that is not a number ("abc") gives ("-1", -1) instead of incrementing.
            Assert.Equal(Tuple.Create("-1", -1), increment("tests_value", 1));
        }

        [Fact]
        public void StoreValueIsRemoved()
        {
            Assert.True(Service<Func<string, string, bool>>(DelegateType.AddToStoreValue)("tests_removed", "abc"));
            Assert.True(Service<Func<string, bool>>(DelegateType.RemoveStoreValue)("tests_removed"));
            Assert.Equal(Tuple.Create("Empty", "Empty"), Service<Func<string, Tuple<string, string>>>(DelegateType.GetStoreValue)("tests_removed"));
        }

        [Fact]
        public void TrialRunsOutAndCannotBeRestarted()
        {
            var getTrial = Service<Func<Tuple<int, int>>>(DelegateType.GetTrial);
            // Before any trial both parts are 0. A TrialType with no period chosen is refused.
            Assert.Equal(Tuple.Create(0, 0), getTrial());
            Assert.False(ActivationFramework.Current.Trial(new TrialType()).Success);

            var remained = Service<Func<long>>(DelegateType.GetTrialTimeRemained);
            // A custom period of 2 seconds. The remaining time is allowed to be 1 or 2 to cover
            // the time already spent.
            Assert.True(ActivationFramework.Current.Trial(new TrialType { DMCustom = true, DMTrialPeriod = 2 }).Success);
            Assert.Equal(2, getTrial().Item1);
            Assert.InRange(remained(), 1, 2);
            // Sleeps past the 2 seconds so the trial has ended. The remaining time is then 0, not
            // negative.
            Thread.Sleep(2100);
            var ended = getTrial();
            Assert.True(ended.Item2 >= ended.Item1);
            Assert.Equal(0, remained());

            // A later trial request succeeds, but the length stays 2, so a running-out trial
            // cannot be restarted with a longer period.
            Assert.True(ActivationFramework.Current.Trial(new TrialType { DMTrialMonth = true }).Success);
            Assert.Equal(2, getTrial().Item1);
        }

        [Fact]
        public void ApplicationStartIsCountedAndReported()
        {
            var launches = Service<Func<string, Tuple<string, string>>>(DelegateType.GetStoreValue);
            // The count read from the store after this call is the base the report is compared
            // with.
            TrackingFramework.Current.ApplicationStarted();
            int first = int.Parse(launches("dm_launch_count").Item2);
            // Port 0 lets the system pick a free port. The probe is stopped so HttpListener can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            AllaRoSettings.TrackingURL = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/track/";
            probe.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(AllaRoSettings.TrackingURL);
                listener.Start();
                try
                {
                    TrackingFramework.Current.ApplicationStarted();
                    var pending = listener.BeginGetContext(null, null);
                    // The report is sent asynchronously, so the test waits up to 10 s for it to
                    // arrive.
                    Assert.True(pending.AsyncWaitHandle.WaitOne(10000));
                    var context = listener.EndGetContext(pending);
                    var report = new StreamReader(context.Request.InputStream).ReadToEnd();
                    context.Response.Close();
                    // The report carries the count raised by exactly one and activation status 0.
                    Assert.Contains("\"dm_launch_count\":" + (first + 1) + ",\"dm_activation_status\":0", report);
                }
                finally
                {
                    // Cleared so later tests send no reports.
                    AllaRoSettings.TrackingURL = "";
                }
            }
        }
    
        [Fact]
        public void DialogTextsAndTrialTimeAreEnglish()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            // fr-CA shows the texts follow Localization ("en") rather than the thread culture.
            // Both cultures are restored in finally.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-CA");
            try
            {
                Texts.LoadLocalization();
                Assert.Equal("Start Trial", Texts.Current.ButtonTitle_StartTrial);
                Assert.DoesNotContain("{0}", Texts.Current.ViewTitle_Welcome);
                // Singular for 1 and plural for 29. With the third flag set, the number counts
                // hours.
                Assert.Equal("1 day left", TrialTimeFormatter.Format(1, true, false));
                Assert.Equal("29 days left", TrialTimeFormatter.Format(29, true, false));
                Assert.Equal("13 hours left", TrialTimeFormatter.Format(13, false, true));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }
    }
}
