using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using SearchHelper.ExtensionModule;
using SearchHelper.ExtensionModule.Extensions;
using SearchHelper.ExtensionModule.Finders;
using Xunit;

namespace Tests.SearchHelper
{
    [Collection("Profile folders")]
    public class FinderTests
    {
        static List<Extension> Scan(ExtensionFinder finder)
        {
            var found = new List<Extension>();
            var done = new ManualResetEventSlim();
            finder.ExtensionFound += found.Add;
            finder.SearchComplete += done.Set;
            finder.Find();
            ProfileTree.Wait(done);
            return found;
        }

        static List<Extension> Clean(ExtensionFinder finder)
        {
            var removed = new List<Extension>();
            var done = new ManualResetEventSlim();
            finder.ExtensionRemoved += removed.Add;
            finder.CleanComplete += done.Set;
            finder.Clean();
            ProfileTree.Wait(done);
            return removed;
        }

        [Fact]
        public void ChromeFindsUnsyncedProfilesExtensionsAndRemovesThem()
        {
            using (var tree = new ProfileTree())
            {
                string userData = Path.Combine(tree.Local, "Google\\Chrome\\User Data\\");
                ProfileTree.Write("{\"account_info\":[{\"full_name\":\"Ann\"}]}", userData, "Default", "Preferences");
                string version = Path.Combine(userData, "Default", "Extensions", "abcdefgh", "2.1_0");
                ProfileTree.Write("{\"name\":\"__MSG_extName__\",\"default_locale\":\"fr\",\"icons\":{\"16\":\"i16.png\",\"128\":\"i128.png\",\"48\":\"i48.png\"}}", version, "manifest.json");
                string messages = ProfileTree.Write("{\"extName\":{\"message\":\"Francais\"}}", version, "_locales", "fr", "messages.json");
                ProfileTree.Write("{\"sync\":{\"extensions\":true}}", userData, "Profile 1", "Preferences");
                ProfileTree.Write("{\"name\":\"Synced\"}", userData, "Profile 1", "Extensions", "zzz", "1.0", "manifest.json");

                var finder = new ChromeExtensionFinder();
                var found = Scan(finder);

                var extension = (ChromeExtension)Assert.Single(found);
                Assert.Equal("Francais", extension.Name);
                Assert.Equal("abcdefgh", extension.CLSID);
                Assert.Equal("Ann", extension.UserName);
                Assert.Equal(Path.Combine(version, "i128.png"), extension.IconPath);
                Assert.Equal(new FileInfo(Path.Combine(version, "manifest.json")).Length + new FileInfo(messages).Length, extension.Size);

                extension.Entry = new ExtensionEntry { Delete = true };
                Assert.Same(extension, Assert.Single(Clean(finder)));
                Assert.False(Directory.Exists(extension.Path));
                Assert.True(Directory.Exists(Path.Combine(userData, "Profile 1", "Extensions", "zzz")));
            }
        }
    }
}
