/*
 * Finds gadget folders under each user profile's Windows Sidebar Gadgets directory and removes the
 * ones marked for deletion. Find clears Results and runs Search on a new thread, which builds one
 * Gadgets path per entry in SpecificPaths.AllUsers and lets FindGadgets add a Gadget for every
 * matching subfolder, raising ExtensionFound for each and signalling completion at the end. Name
 * and icon come from an XML file found by SearchGadgetXML, or from the folder name when none
 * qualifies, and size is the total of all files beneath the folder. Clean walks Results, stops any
 * sidebar processes once before the first deletion, deletes each marked folder and restarts
 * sidebar.exe if processes were stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Security.AccessControl;
using Microsoft.Win32;
using SearchHelper.ExtensionModule.Finders;

namespace SearchHelper.ExtensionModule
{
    public class GadgetFinder : ExtensionFinder
    {
        public override event Action<Extension> ExtensionFound;
        public override event Action<Extension> ExtensionRemoved;

        public GadgetFinder() : base() { }

        /// <summary>
        /// Null means this finder adds nothing to the holder list, because GetHolderPrograms in the
        /// manager skips null results.
        /// </summary>
        public override ExtensionHolder GetHolderProgram()
        {
            return null;
        }

        public override void Find()
        {
            base.Find();
            // Results from a previous scan are dropped before the search thread starts adding to
            // the list again.
            Results.Clear();
            FinderThread = new Thread(Search);
            // The new thread takes the caller's cultures, so the culture-dependent ToLower calls
            // during the search behave as they would on the calling thread.
            FinderThread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            FinderThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            FinderThread.Start();
        }

        void Search()
        {
            string pathBeforeUser = "";
            string pathAfterUser = "";
            string pathLocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string userName = Environment.UserName;
            // Splits LocalApplicationData around the first segment containing the user name. For
            // example, C:\Users\name\AppData\Local gives pathBeforeUser "C:\Users\" and pathAfterUser
            // "AppData\Local\". Each entry in AllUsers is then put in place of the user name. If
            // no segment matches, pathBeforeUser becomes the whole path and pathAfterUser stays empty.
            string[] pathParts = pathLocalAppData.Split(Path.DirectorySeparatorChar);

            int i = 0;
            while (i < pathParts.Length && !pathParts[i].Contains(userName))
            {
                pathBeforeUser += pathParts[i] + Path.DirectorySeparatorChar;
                i++;
            }
            // Steps past the segment that holds the user name; when nothing matched, i ends past
            // the array and the loop below adds nothing.
            i++;

            for (; i < pathParts.Length; i++)
                pathAfterUser += pathParts[i] + Path.DirectorySeparatorChar;

            foreach (string user in SpecificPaths.AllUsers)
            {
                // Each user gets its own try, so one unreadable profile folder does not end the
                // scan of the others.
                try
                {
                    FindGadgets(pathBeforeUser + user + Path.DirectorySeparatorChar + pathAfterUser + "Microsoft\\Windows Sidebar\\Gadgets\\");
                }
                catch { }
            }
            
            InvokeSearchComplete();
        }

        void FindGadgets(string dir)
        {
            if (!Directory.Exists(dir))
                return;

            string[] dirs = Directory.GetDirectories(dir);

            foreach (string d in dirs)
            {
                SleepPause();

                // Only the folder name is tested, in lower case, so "Clock.Gadget" and "MyGadgetX"
                // both count.
                if (Path.GetFileName(d).ToLower().IndexOf("gadget") >= 0)
                {
                    string iconPath, fullName;
                    string gadgetSettingsXML = SearchGadgetXML(d);
                    
                    // An empty result from SearchGadgetXML fails this test, and so does an XML
                    // path without ".gadget" in it, for example a file directly in a folder named
                    // "Clockgadget"; both use the fallback below.
                    if (gadgetSettingsXML.IndexOf(".gadget") >= 0)
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        // With no resolver, Load does not fetch external DTDs or entities
                        // referenced by the file.
                        xmlDocument.XmlResolver = null;
                        xmlDocument.Load(gadgetSettingsXML);
                        // A missing element leaves its value empty; the gadget is still reported.
                        iconPath = d + "\\" + xmlDocument.GetElementsByTagName("Icons")[0]?.Attributes["src"]?.Value;
                        fullName = xmlDocument.GetElementsByTagName("Name")[0]?.InnerText;
                    }
                    else
                    {
                        iconPath = d + "\\#icon.ico";
                        // Replace is case-sensitive, so "Weathergadget" gives "Weather" while
                        // "Clock.Gadget" keeps its full name.
                        fullName = d.Substring(d.LastIndexOf('\\') + 1).Replace("gadget", "");
                    }

                    // Size is summed over every file in the folder and all its subfolders.
                    Gadget gadget = new Gadget() { Name = fullName, Size = GetSize(GetFiles(d)), IconPath = iconPath, Path = d };

                    Results.Add(gadget);

                    if (ExtensionFound != null)
                        ExtensionFound(gadget);
                }
            }
        }

        /// <summary>
        /// Returns the first ".xml" file directly in the folder, otherwise any ".xml" anywhere
        /// below whose path contains "gadget", otherwise the result of the same search in
        /// ExtraFiles, or an empty string. The extension test is case-sensitive.
        /// </summary>
        string SearchGadgetXML(string path)
        {
            if (!Directory.Exists(path))
                return string.Empty;

            string[] directoryFiles = Directory.GetFiles(path);

            foreach (string file in directoryFiles)
            {
                if (Path.GetExtension(file) == ".xml")
                    return file;
            }

            var files = GetFiles(path);

            foreach (string file in files)
            {
                if (file.ToLower().IndexOf("gadget") >= 0)
                {
                    if (Path.GetExtension(file) == ".xml")
                        return file;
                }
            }

            // Recursion stops when no deeper ExtraFiles folder exists.
            string newPath = path + "\\ExtraFiles";

            if (Directory.Exists(newPath))
                return SearchGadgetXML(newPath);

            return string.Empty;
        }

        /// <summary>
        /// An error while reading a length is not caught here and ends that user's pass in Search.
        /// </summary>
        long GetSize(List<string> files)
        {
            long size = 0;

            foreach (string path in files)
                size += new FileInfo(path).Length;

            return size;
        }

        /// <summary>
        /// Walks the tree breadth-first with a queue; a folder whose subfolders or files cannot be
        /// listed is skipped without error.
        /// </summary>
        List<string> GetFiles(string path)
        {
            List<string> files = new List<string>();
            Queue<string> queue = new Queue<string>();

            queue.Enqueue(path);
            while (queue.Count > 0)
            {
                path = queue.Dequeue();
                try
                {
                    foreach (string subDir in Directory.GetDirectories(path))
                    {
                        queue.Enqueue(subDir);
                    }
                }
                catch (Exception ex)
                {
                }
                string[] dirFiles = null;
                try
                {
                    dirFiles = Directory.GetFiles(path);
                }
                catch (Exception ex)
                {
                }
                if (dirFiles != null)
                {
                    files.AddRange(dirFiles);
                }
            }

            return files;
        }

        public override void Clean()
        {
            base.Clean();

            try
            {
                bool killed = false;
                bool checkedSidebar = false;

                for (int i = 0; i < Results.Count; i++)
                {
                    // create new gadget variable every time to work with it
                    // can't use results directly because it be modified
                    Extension gadget = Results[i];

                    if (gadget.Entry != null)
                    {
                        // if we are about to delete this gadget
                        if (MustExtensionBeDeleted(gadget))
                        {
                            // if check sidebar wasn't made
                            if (!checkedSidebar)
                            {
                                // kill all proccesses called "sidebar"
                                killed = KillSidebar();

                                // Set even when nothing was killed, so the processes are looked up
                                // at most once per Clean.
                                checkedSidebar = true;
                            }

                            // Raised before the delete is attempted and even when it fails; the
                            // manager counts these calls for its progress.
                            if (ExtensionRemoved != null)
                                ExtensionRemoved(gadget);

                            // kill gadget
                            try { Directory.Delete(gadget.Path, true); }
                            catch { }

                            // and delete from results
                            Results.RemoveAt(i);
                            // The next item has shifted into index i, so stepping back keeps it
                            // from being skipped; removing index 2 of 5 moves the old item 3 to
                            // index 2.
                            i--;
                        }
                    }
                }

                // if we kill some processes lets restart them
                if (killed)
                {
                    string systemDisk = SpecificPaths.GetDiscC;
                    List<string> pf = SpecificPaths.PossibleNamesProgramFiles;

                    try
                    {
                        // The second entry of PossibleNamesProgramFiles is tried before the first.
                        string exePath1 = systemDisk + pf[1] + "\\Windows Sidebar\\sidebar.exe";
                        string exePath2 = systemDisk + pf[0] + "\\Windows Sidebar\\sidebar.exe";

                        if (File.Exists(exePath1))
                            Process.Start(exePath1);
                        else if (File.Exists(exePath2))
                            Process.Start(exePath2);
                    }
                    catch { }
                }
            }
            catch { }

            // Reached even after errors above, since all of the work sits inside try blocks.
            InvokeCleanComplete();
        }

        bool KillSidebar()
        {
            var sidebarProcesses = Process.GetProcessesByName("sidebar");
            // True whenever a sidebar process was found, even if killing it fails.
            bool status = sidebarProcesses.Length != 0;

            foreach (var p in sidebarProcesses)
            {
                try
                {
                    p.Kill();
                    // Waiting lets folder deletion start only after the process has exited.
                    p.WaitForExit();
                }
                catch { }
            }

            return status;
        }
    }
}
