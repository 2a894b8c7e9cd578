using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using SearchHelper.ExtensionModule;
using SearchHelper.ExtensionModule.Finders;
using Xunit;

namespace Tests.SearchHelper
{
    public class ManagerTests
    {
        /// <summary>
        /// Finders may report from several threads, hence the locks. Dictionary.Add throws on a
        /// duplicate name, so any extension reported twice fails the test.
        /// </summary>
        static Dictionary<string, Extension> Scan(ExtensionManager manager, ref int completions)
        {
            var found = new Dictionary<string, Extension>();
            int count = 0;
            var done = new ManualResetEventSlim();
            manager.ExtensionFound += e => { lock (found) found.Add(e.Name, e); };
            manager.SearchComplete += () => { Interlocked.Increment(ref count); done.Set(); };
            manager.StartScan();
            ProfileTree.Wait(done);
            // Waits past the first SearchComplete so a late second one would be counted.
            Thread.Sleep(300);
            completions = count;
            return found;
        }

        /// <summary>
        /// Handlers are detached afterwards so a second Clean on the same manager does not record
        /// into the earlier lists.
        /// </summary>
        static List<double> Clean(ExtensionManager manager, List<Extension> removed)
        {
            var progress = new List<double>();
            var done = new ManualResetEventSlim();
            Action<double> onProgress = p => { lock (progress) progress.Add(p); };
            Action<Extension> onRemoved = e => { lock (removed) removed.Add(e); };
            ThreadStart onComplete = done.Set;
            manager.Progress += onProgress;
            manager.ExtensionRemoved += onRemoved;
            manager.CleanComplete += onComplete;
            manager.Clean();
            ProfileTree.Wait(done);
            manager.Progress -= onProgress;
            manager.ExtensionRemoved -= onRemoved;
            manager.CleanComplete -= onComplete;
            return progress;
        }

        [Fact]
        public void ScanReportsEveryFindersExtensionsOnceAndCleanRemovesTheMarkedOnes()
        {
            using (var tree = new ProfileTree())
            {
                string userData = Path.Combine(tree.Local, "Google\\Chrome\\User Data\\");
                ProfileTree.Write("{}", userData, "Default", "Preferences");
                // With empty Preferences, the user name comes from Local State's info_cache.
                ProfileTree.Write("{\"profile\":{\"info_cache\":{\"Default\":{\"name\":\"Person 1\"}}}}", tree.Local, "Google\\Chrome\\User Data\\Local State");
                ProfileTree.Write("{\"name\":\"Chrome ext\"}", userData, "Default", "Extensions", "cext", "1.0", "manifest.json");
                ProfileTree.Write("{\"name\":\"Opera ext\"}", tree.Roaming, "Opera", "Opera Stable", "Extensions", "oext", "1.0", "manifest.json");
                ProfileTree.Write("{\"name\":\"Developer ext\"}", tree.Other, "AppData", "Roaming", "Opera", "Opera Developer", "Extensions", "dext", "2.0", "manifest.json");
                string gadgets = ProfileTree.WindowsFolder(Path.Combine(tree.Other, "AppData", "Local"), "Microsoft\\Windows Sidebar\\Gadgets\\");
                ProfileTree.Write("<gadget><Name>Clock</Name><Icons src=\"i.png\"/><ClassName>c</ClassName></gadget>", gadgets, "Clock.gadget", "gadget.xml");

                var manager = new ExtensionManager();
                int completions = 0;
                var found = Scan(manager, ref completions);

                // All finders together raise SearchComplete once.
                Assert.Equal(1, completions);
                Assert.Equal(new[] { "Chrome ext", "Clock", "Developer ext", "Opera ext" }, found.Keys.OrderBy(k => k));
                Assert.Equal("Person 1", found["Chrome ext"].UserName);

                // Progress counts the marked extensions of all finders; a second clean starts
                // afresh and is not undone by a rescan.
                found["Chrome ext"].Entry = new ExtensionEntry { Delete = true };
                found["Opera ext"].Entry = new ExtensionEntry { Delete = true };
                found["Clock"].Entry = new ExtensionEntry();
                var removed = new List<Extension>();
                // Two marked extensions give 50 then 100: progress is removed over marked, in
                // percent.
                Assert.Equal(new[] { 50d, 100d }, Clean(manager, removed));
                Assert.Equal(new[] { "Chrome ext", "Opera ext" }, removed.Select(e => e.Name).OrderBy(n => n));
                Assert.False(Directory.Exists(found["Chrome ext"].Path));
                Assert.False(Directory.Exists(found["Opera ext"].Path));
                Assert.True(Directory.Exists(found["Clock"].Path));

                found["Clock"].Entry.Delete = true;
                removed.Clear();
                // The second clean counts only its own single mark, so it reports 100 at once.
                Assert.Equal(new[] { 100d }, Clean(manager, removed));
                Assert.Equal("Clock", Assert.Single(removed).Name);
                Assert.False(Directory.Exists(found["Clock"].Path));
                // Unmarked extensions survive both cleans.
                Assert.True(Directory.Exists(found["Developer ext"].Path));
            }
        }

        [Fact]
        public void StopScanEndsTheFindersWithoutSearchComplete()
        {
            using (var tree = new ProfileTree())
            {
                string gadgets = ProfileTree.WindowsFolder(tree.Local, "Microsoft\\Windows Sidebar\\Gadgets\\");
                // 500 gadgets keep the scan busy long enough to be stopped midway.
                for (int i = 0; i < 500; i++)
                    ProfileTree.Write("x", gadgets, "G" + i + ".gadget", "g.js");
                // A running "opera" keeps the scan waiting for the browsers; a stop then ends it.
                string opera = Path.Combine(tree.Root, "opera");
                File.Copy("/bin/sleep", opera);
                // The copy is made executable so it can be started as "opera".
                Process.Start("chmod", "+x " + opera).WaitForExit();
                Process.Start(opera, "5");
                // Gives the fake browser time to show up in the process list.
                Thread.Sleep(200);

                var manager = new ExtensionManager();
                int found = 0, completions = 0;
                var first = new ManualResetEventSlim();
                manager.ExtensionFound += e => { Interlocked.Increment(ref found); first.Set(); };
                manager.SearchComplete += () => Interlocked.Increment(ref completions);
                manager.StartScan();
                manager.StopScan();
                Thread.Sleep(1500);
                // A stop issued before any result leaves neither a found extension nor a
                // SearchComplete.
                Assert.Equal(0, found + completions);

                manager.StartScan();
                ProfileTree.Wait(first);
                manager.StopScan();
                int atStop = found;
                Thread.Sleep(300);

                // No result arrives after StopScan returns, and the stop came before all 500 were
                // reported.
                Assert.Equal(atStop, found);
                Assert.True(found < 500);
                Assert.Equal(0, completions);
            }
        }

        [Fact]
        public void CleanWhileAScanWaitsForTheBrowsersCleansWithoutScanning()
        {
            using (var tree = new ProfileTree())
            {
                string gadgets = ProfileTree.WindowsFolder(tree.Local, "Microsoft\\Windows Sidebar\\Gadgets\\");
                ProfileTree.Write("<gadget><Name>Clock</Name><Icons src=\"i.png\"/><ClassName>c</ClassName></gadget>", gadgets, "Clock.gadget", "gadget.xml");
                var manager = new ExtensionManager();
                int completions = 0;
                var found = Scan(manager, ref completions);
                found["Clock"].Entry = new ExtensionEntry { Delete = true };

                // A running "opera" keeps the new scan waiting for the browsers; the clean asked
                // for meanwhile takes its place.
                string opera = Path.Combine(tree.Root, "opera");
                File.Copy("/bin/sleep", opera);
                Process.Start("chmod", "+x " + opera).WaitForExit();
                Process.Start(opera, "5");
                Thread.Sleep(200);
                int rescans = 0;
                manager.SearchComplete += () => Interlocked.Increment(ref rescans);
                manager.StartScan();
                var removed = new List<Extension>();
                Clean(manager, removed);
                Thread.Sleep(300);

                Assert.Equal("Clock", Assert.Single(removed).Name);
                Assert.False(Directory.Exists(found["Clock"].Path));
                // The pending scan never completes; the clean ran in its place.
                Assert.Equal(0, rescans);
            }
        }

        [Fact]
        public void HolderProgramsComeFromTheUninstallList()
        {
            // A unique key avoids clashing with real entries or earlier runs. DeleteSubKeyTree
            // with false tolerates a missing key in finally.
            string key = "SearchHelperTest" + Guid.NewGuid().ToString("N");
            string native = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + key;
            string wow64 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + key;
            try
            {
                using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(native))
                {
                    entry.SetValue("DisplayName", "Google Chrome");
                    entry.SetValue("InstallLocation", @"C:\Chrome");
                }
                using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(wow64))
                {
                    // A WOW6432Node entry counts too, and "Opera Stable 95.0" still matches Opera.
                    entry.SetValue("DisplayName", "Opera Stable 95.0");
                    entry.SetValue("InstallLocation", @"C:\Opera");
                }

                var holders = new ExtensionManager().GetHolderPrograms();

                Assert.Equal(new[] { "Opera", "Opera Developer", "Google Chrome" }, holders.Select(h => h.Name));
                // Opera Developer matched no uninstall entry, so its location stays null.
                Assert.Equal(new[] { @"C:\Opera", null, @"C:\Chrome" }, holders.Select(h => h.InstallLocation));
                Assert.Equal(new[] { "opera", "opera", "chrome.exe" }, holders.Select(h => h.ProcessName));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(native, false);
                Registry.LocalMachine.DeleteSubKeyTree(wow64, false);
            }
        }

        [Fact]
        public void MonitorClosesRunningHoldersThenEndsOnce()
        {
            // A random name keeps any other running process from matching.
            string name = "hold" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string program = Path.Combine(Path.GetTempPath(), name);
            File.Copy("/bin/sleep", program);
            Process holder = null;
            try
            {
                Process.Start("chmod", "+x " + program).WaitForExit();
                holder = Process.Start(program, "30");
                Thread.Sleep(200);

                var monitor = new HolderProgramMonitor();
                // ProcessName carries ".exe" although the running file has none.
                monitor.Holders.Add(new ExtensionHolder { Name = "Test", ProcessName = name + ".exe" });
                int ended = 0;
                var done = new ManualResetEventSlim();
                monitor.MonitoringEnded += () => { Interlocked.Increment(ref ended); done.Set(); };
                monitor.Start(100);
                ProfileTree.Wait(done);

                Assert.True(holder.HasExited);
                monitor.Start(100);
                Thread.Sleep(300);
                // A second Start after monitoring ended does not raise MonitoringEnded again.
                Assert.Equal(1, ended);
            }
            finally
            {
                // Killed here only if the monitor failed to close it.
                if (holder != null && !holder.HasExited)
                    holder.Kill();
                File.Delete(program);
            }
        }
    }
}
