using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using SearchHelper;
using SearchHelper.ExtensionModule;
using SearchHelper.ExtensionModule.Extensions;
using SearchHelper.ExtensionModule.Finders;
using Xunit;

namespace Tests.SearchHelper
{
    public class FinderTests
    {
        /// <summary>
        /// Handlers are attached before Find so results raised early are not missed.
        /// </summary>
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
                // The user name comes from account_info's full_name in the profile's Preferences.
                ProfileTree.Write("{\"account_info\":[{\"full_name\":\"Ann\"}]}", userData, "Default", "Preferences");
                string version = Path.Combine(userData, "Default", "Extensions", "abcdefgh", "2.1_0");
                // "__MSG_extName__" is looked up in the default_locale messages. The "128" icon is
                // chosen even though "48" is listed after it.
                ProfileTree.Write("{\"name\":\"__MSG_extName__\",\"default_locale\":\"fr\",\"icons\":{\"16\":\"i16.png\",\"128\":\"i128.png\",\"48\":\"i48.png\"}}", version, "manifest.json");
                string messages = ProfileTree.Write("{\"extName\":{\"message\":\"Francais\"}}", version, "_locales", "fr", "messages.json");
                // A profile with extension sync on is skipped, so only the Default profile's
                // extension is found.
                ProfileTree.Write("{\"sync\":{\"extensions\":true}}", userData, "Profile 1", "Preferences");
                ProfileTree.Write("{\"name\":\"Synced\"}", userData, "Profile 1", "Extensions", "zzz", "1.0", "manifest.json");

                var finder = new ChromeExtensionFinder();
                var found = Scan(finder);

                var extension = (ChromeExtension)Assert.Single(found);
                Assert.Equal("Francais", extension.Name);
                // CLSID is the extension's folder name, not its version folder.
                Assert.Equal("abcdefgh", extension.CLSID);
                Assert.Equal("Ann", extension.UserName);
                Assert.Equal(Path.Combine(version, "i128.png"), extension.IconPath);
                // Size is the sum of the version folder's files: the manifest plus the messages
                // file.
                Assert.Equal(new FileInfo(Path.Combine(version, "manifest.json")).Length + new FileInfo(messages).Length, extension.Size);

                extension.Entry = new ExtensionEntry { Delete = true };
                Assert.Same(extension, Assert.Single(Clean(finder)));
                Assert.False(Directory.Exists(extension.Path));
                // Removing one extension leaves the synced profile's extensions in place.
                Assert.True(Directory.Exists(Path.Combine(userData, "Profile 1", "Extensions", "zzz")));
            }
        }
        [Fact]
        public void OperaFindsExtensionsOfEveryProfileAndRemovesThemWithTheirTraces()
        {
            using (var tree = new ProfileTree())
            {
                // Opera is searched in another user's profile under tree.Other as well as in
                // tree.Roaming.
                string opera = Path.Combine(tree.Other, "AppData", "Roaming", "Opera", "Opera Stable");
                string extensions = Path.Combine(opera, "Extensions");
                string version = Path.Combine(extensions, "ext1", "1.0");
                ProfileTree.Write("{\"name\":\"__MSG_appName__\",\"default_locale\":\"de\",\"icons\":{\"16\":\"a.png\",\"48\":\"b.png\",\"512\":\"c.png\"}}", version, "manifest.json");
                ProfileTree.Write("{\"appName\":{\"message\":\"Hallo\"}}", version, "_locales", "de", "messages.json");
                // An empty version folder has no manifest and is passed over in favour of 1.0.
                Directory.CreateDirectory(Path.Combine(extensions, "ext1", "2.0"));
                // After cleaning, only the ext1 key and its list item are gone. Sibling values and
                // the non-ASCII text must survive.
                string metadata = ProfileTree.Write("{\"install_info\":{\"ext1\":{\"v\":1},\"list\":[\"ext1\",\"def\"],\"keep\":\"Caf\u00e9\"},\"other\":\"ext1\"}", extensions, "ext1", "metadata.json");
                string localState = ProfileTree.Write("{\"readium-1\":{\"blacklist\":{\"ext1\":true,\"x\":true}}}", opera, "Local State");
                ProfileTree.Write("{\"name\":\"Plain\"}", tree.Roaming, "Opera", "Opera Stable", "Extensions", "ext2", "3.0", "manifest.json");

                var finder = new OperaExtensionFinder();
                var found = Scan(finder).OrderBy(e => e.Name).ToList();

                Assert.Equal(new[] { "Hallo", "Plain" }, found.Select(e => e.Name));
                Assert.Equal(Path.Combine(extensions, "ext1"), found[0].Path);
                // Opera takes the "48" icon even though "512" exists.
                Assert.Equal(Path.Combine(version, "b.png"), found[0].IconPath);
                Assert.Equal(Helper.GetSize(version), found[0].Size);
                Assert.Equal(2, finder.Results.Count);

                found[0].Entry = new ExtensionEntry { Delete = true };
                // An entry without Delete is left on disk.
                found[1].Entry = new ExtensionEntry();
                Assert.Same(found[0], Assert.Single(Clean(finder)));
                // Cleaning removes the version folders but keeps the ext1 folder that holds
                // metadata.json.
                Assert.Empty(Directory.GetDirectories(Path.Combine(extensions, "ext1")));
                Assert.True(JToken.DeepEquals(JToken.Parse("{\"install_info\":{\"list\":[\"def\"],\"keep\":\"Caf\u00e9\"},\"other\":\"ext1\"}"), JToken.Parse(File.ReadAllText(metadata))));
                // The ext1 entry is also removed from the blacklist in Local State.
                Assert.True(JToken.DeepEquals(JToken.Parse("{\"readium-1\":{\"blacklist\":{\"x\":true}}}"), JToken.Parse(File.ReadAllText(localState))));
                Assert.True(Directory.Exists(found[1].Path));
            }
        }

        [Fact]
        public void GadgetsAreFoundInEveryProfileAndRemoved()
        {
            using (var tree = new ProfileTree())
            {
                string gadgets = ProfileTree.WindowsFolder(tree.Local, "Microsoft\\Windows Sidebar\\Gadgets\\");
                string clock = Path.Combine(gadgets, "Clock.gadget");
                ProfileTree.Write("<gadget><Name>Clock</Name><Icons src=\"icon.png\"/><ClassName>clk</ClassName></gadget>", clock, "gadget.xml");
                string notes = Path.Combine(ProfileTree.WindowsFolder(Path.Combine(tree.Other, "AppData", "Local"), "Microsoft\\Windows Sidebar\\Gadgets\\"), "Notes.gadget");
                // A gadget folder without gadget.xml is still found. Its size is the 10 bytes of
                // notes.js.
                ProfileTree.Write("0123456789", notes, "js", "notes.js");
                // A folder without the ".gadget" suffix is not a gadget.
                ProfileTree.Write("x", gadgets, "Readme", "readme.txt");

                var finder = new GadgetFinder();
                var found = Scan(finder).OrderBy(e => e.Name).ToList();

                Assert.Equal(new[] { notes, clock }, found.Select(e => e.Path));
                Assert.Equal("Clock", found[1].Name);
                // The icon path is joined with a backslash, not Path.Combine.
                Assert.Equal(clock + "\\icon.png", found[1].IconPath);
                // Only gadget.xml counts towards this gadget's size.
                Assert.Equal(new FileInfo(Path.Combine(clock, "gadget.xml")).Length, found[1].Size);
                Assert.Equal(10, found[0].Size);

                found[1].Entry = new ExtensionEntry { Delete = true };
                Assert.Same(found[1], Assert.Single(Clean(finder)));
                Assert.False(Directory.Exists(clock));
                Assert.True(Directory.Exists(notes));
            }
        }

        [Fact]
        public void GadgetsWhoseSettingsLackAnElementAreFound()
        {
            using (var tree = new ProfileTree())
            {
                string gadgets = ProfileTree.WindowsFolder(tree.Local, "Microsoft\\Windows Sidebar\\Gadgets\\");
                // Neither a missing Icons/ClassName nor a missing Name drops a gadget from the
                // results.
                ProfileTree.Write("<gadget><Name>Clock</Name></gadget>", gadgets, "Clock.gadget", "gadget.xml");
                ProfileTree.Write("<gadget><Icons src=\"i.png\"/><ClassName>n</ClassName></gadget>", gadgets, "Notes.gadget", "gadget.xml");

                var found = Scan(new GadgetFinder());

                Assert.Equal(2, found.Count);
                Assert.Contains(found, e => e.Name == "Clock");
            }
        }
    }
}
