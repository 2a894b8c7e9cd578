using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Alvario.Common.DeviceUtilities;
using Alvario.Common.Helper.IOHelper;
using Alvario.Common.Shared;
using Xunit;

namespace Tests.AlvarioCommon
{
    public class SmallServicesTests
    {
        [Fact]
        public void ReleaserDeletesFilesThenFoldersDeepestFirst()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var deepest = Directory.CreateDirectory(Path.Combine(root, "b", "c")).FullName;
            var file = Path.Combine(deepest, "f.txt");
            File.WriteAllText(file, "f");

            // Folders are listed shallowest first on purpose; root only disappears if the file
            // goes first and then c, b and root in reverse depth.
            SystemEntriesReleaser.Release(new[] { file }, new[] { root, Path.Combine(root, "b"), deepest }, 1);

            Assert.False(Directory.Exists(root));
        }

        [Fact]
        public void UsbLeftoversReadFromXml()
        {
            // Element names must match the XML mapping of UsbDeviceLeftovers, and SearchOption
            // values are the enum member names.
            const string xml = "<UsbDeviceLeftovers><File><Path>autorun.inf</Path><SearchOption>TopDirectoryOnly</SearchOption></File>"
                               + "<Directory><Path>System Volume Information</Path><SearchOption>AllDirectories</SearchOption></Directory></UsbDeviceLeftovers>";

            var leftovers = (UsbDeviceLeftovers)new XmlSerializer(typeof(UsbDeviceLeftovers)).Deserialize(new StringReader(xml));

            Assert.Equal("autorun.inf", leftovers.Files.Single().Path);
            Assert.Equal(SearchOption.AllDirectories, leftovers.Directories.Single().SearchOption);
        }

        [Fact]
        public void FormattableStringFormatsItsKeyWithItsArguments()
        {
            var text = new CmpcFormattableString("Hello {0} {1}", new object[] { "W", 2 });

            // Placeholders are filled in argument order: {0} takes W and {1} takes 2.
            Assert.Equal("Hello W 2", text.ToString(null));
            Assert.Equal(2, text.ArgumentCount);
        }
    }
}
