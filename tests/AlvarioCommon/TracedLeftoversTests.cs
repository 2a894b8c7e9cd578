using System;
using System.IO;
using System.Linq;
using System.Threading;
using Alvario.Common.GZip;
using Alvario.Common.Uninstall.Data;
using Alvario.Common.Uninstall.Parser;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

namespace Tests.AlvarioCommon
{
    public class TracedLeftoversTests
    {
        /// <summary>
        /// Traced data is stored as JSON run through the same convert-and-compress step the parsers
        /// undo.
        /// </summary>
        private static string Trace(object items)
        {
            return StringConverterCompresser.ConvertCompressString(JsonConvert.SerializeObject(items));
        }

        [Fact]
        public void TracedFilesAndFoldersResolveAliasesKeepWhatExistsAndExpandFolders()
        {
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // A uniquely named folder under the real application data folder gives the
            // {APPLICATIONDATA} alias something to resolve to.
            var appDataName = "AlvarioTests" + Guid.NewGuid().ToString("N");
            var appDataFolder = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appDataName)).FullName;
            try
            {
                var traced = Directory.CreateDirectory(Path.Combine(root, "a")).FullName;
                var sub = Directory.CreateDirectory(Path.Combine(traced, "sub")).FullName;
                File.WriteAllText(Path.Combine(traced, "f.txt"), "f");
                File.WriteAllText(Path.Combine(sub, "g.txt"), "g");
                var entity = new ApplicationDataEntity
                {
                    FileOrFolderItemsData = Trace(new[]
                    {
                        new { CutItemPath = traced },
                        new { CutItemPath = "{APPLICATIONDATA}\\" + appDataName + "\\" },
                        new { CutItemPath = Path.Combine(root, "missing") },
                        new { CutItemPath = "{NOSUCHFOLDER}\\x" },
                    }),
                };
                var parser = new TracedFilesAndFoldersLeftoversParser(entity, CancellationToken.None);

                var items = parser.GetTracedInfo().ToList();
                // GetTracedInfo resolves aliases and drops the trailing backslash, but keeps
                // missing paths; an unknown alias yields an empty path.
                Assert.Equal(new[] { traced, appDataFolder, Path.Combine(root, "missing"), "" }, items.Select(item => item.Path));

                // Validation drops the missing and empty paths; expansion lists each folder, then
                // its files, then its subfolders with their own files.
                var expanded = parser.PopulateTracedChilds(parser.ValidateItems(items)).Select(item => item.Path);
                Assert.Equal(new[] { traced, Path.Combine(traced, "f.txt"), sub, Path.Combine(sub, "g.txt"), appDataFolder }, expanded);
            }
            finally
            {
                Directory.Delete(root, true);
                Directory.Delete(appDataFolder, true);
            }
        }

        [Fact]
        public void TracedRegistryKeepsExistingKeysAndValuesAndExpandsKeys()
        {
            var keyPath = "Software\\AlvarioTests" + Guid.NewGuid().ToString("N");
            var fullPath = "HKEY_CURRENT_USER\\" + keyPath;
            using (var key = Registry.CurrentUser.CreateSubKey(keyPath))
            using (var sub = key.CreateSubKey("Sub"))
            {
                key.SetValue("Ver", "1");
                // An empty value name sets the key's default value, which the parser calls
                // (Default).
                key.SetValue("", "default");
                sub.SetValue("X", 1);
            }

            try
            {
                var entity = new ApplicationDataEntity
                {
                    RegestryItemsData = Trace(new[]
                    {
                        new { Key = fullPath, Value = (string)null },
                        new { Key = fullPath, Value = "Ver" },
                        new { Key = fullPath, Value = "" },
                        new { Key = fullPath, Value = "Gone" },
                        new { Key = fullPath + "\\Missing", Value = (string)null },
                    }),
                };
                var parser = new TracedRegistryLeftoversParser(entity, CancellationToken.None);

                var items = parser.GetTracedInfo().ToList();
                // An item without a value is named after the last segment of its key path.
                Assert.Equal(new[] { fullPath.Split('\\').Last(), "Ver", "(Default)", "Gone", "Missing" }, items.Select(item => ((Alvario.Common.Uninstall.Leftovers.LeftoverItemModel)item).Name));

                var valid = parser.ValidateItems(items).ToList();
                // Validation drops the absent value Gone and the absent key Missing; the key item
                // itself has no value name.
                Assert.Equal(new[] { null, "Ver", "(Default)" }, valid.Select(item => item.ValueName));

                // Ids are lower case, with a value joined to its key by a pipe; an ordinal sort
                // fixes the order for comparison.
                var expanded = parser.PopulateTracedChilds(valid).Select(item => item.Id).OrderBy(id => id, StringComparer.Ordinal);
                var ids = new[] { fullPath, fullPath + "\\Sub", fullPath + "\\Sub|X", fullPath + "|(Default)", fullPath + "|Ver" };
                Assert.Equal(ids.Select(id => id.ToLowerInvariant()), expanded);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(keyPath);
            }
        }

        [Fact]
        public void ProgramNamesLoseVersionArchitectureAndBracketContent()
        {
            // Version marks, architecture words and bracketed text are all stripped, leaving just
            // the name.
            Assert.Equal("Foo", ProgramNameParser.ClearProgramName("Foo (nOname v.2.2)"));
            Assert.Equal("Browser", ProgramNameParser.ClearProgramName("Browser 115.0.2 (x64 en-US)"));
            Assert.Equal("App", ProgramNameParser.ClearProgramName("App v3.1 64bit"));
        }
    }
}
