using System;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Linq;
using System.Globalization;
using System.Management;
using System.Collections.Generic;

namespace App
{
    /// <summary>
    /// Snapshot of host details built once per run. Each probe has its own try block, so a failing
    /// probe leaves only its property at the default (null or 0) and the rest still fill in.
    /// </summary>
    class SystemInfo
    {
        static SystemInfo _instance;

        SystemInfo()
        {
            CpuCount = Environment.ProcessorCount;
            try {
                Platform = HostInfo.ProcessorArchitecture.ToString ();
            } catch {
            }
            try {
                OsVersion = OperatingSystemNames.GetOsName (HostInfo.OsVersion);
            } catch {
            }
            try {
                SystemVirtualization = HostInfo.ProductRelease.ToString ();
            } catch {
            }
            try {
                NetworkInterface[] networkInterface = NetworkInterface.GetAllNetworkInterfaces ();
                // First throws when no interface has a hardware address. The catch then leaves
                // MacAddress null. Ordering by Id makes the same interface win on every run.
                NetworkInterface primaryInterface = networkInterface.Where (networkInterface1 => !string.IsNullOrEmpty (networkInterface1.GetPhysicalAddress ().ToString ())).OrderBy (networkInterface1 => networkInterface1.Id).First ();
                if (primaryInterface != null) MacAddress = string.Join (":", primaryInterface.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString ("X2")));
            } catch {
            }
            try {
                // Bytes to MiB, e.g. 8589934592 / 1024 / 1024 = 8192.
                double ramMegabytes = (double)HostInfo.GetTotalPhysicalMemory() / 1024 / 1024;
                RamSize = Convert.ToInt32 (ramMegabytes);
            }
            catch {
            }
            try {
                Language = System.Globalization.CultureInfo.CurrentCulture.EnglishName;
            }
            catch {
            }
            try {	
                RegistryKey virtualMachine = null;
                try {
                    virtualMachine = Registry.LocalMachine.OpenSubKey("HARDWARE\\ACPI\\DSDT");
                    if(virtualMachine != null) {
                        // When the value is absent, CpuSpeed becomes 0.
                        var value = virtualMachine.GetValueNames().Contains("VBOX__") ?  virtualMachine.GetValue ("VBOX__") : null;
                        CpuSpeed = value != null ? (int)value : 0;
                        // If this value is missing, ToString throws, CpuType stays null and the
                        // catch below disposes the key.
                        CpuType = virtualMachine.GetValue ("RW*0").ToString ();
                        virtualMachine.Dispose ();
                    }
                }catch {
                    if (virtualMachine != null) {
                        virtualMachine.Dispose ();
                    }
                }
            }
            catch {
            }
            try {
                VideoCards = new List<VideoCard> ();
                var searcher = new ManagementObjectSearcher("select * from Win32_VideoController");
                var videoControllers = searcher.Get();
                var controllerEnumerator = videoControllers.GetEnumerator();
                try {
                    while (controllerEnumerator.MoveNext()) {
                        var controller = controllerEnumerator.Current;
                        VideoCard videoCard = new VideoCard();
                        videoCard.VideoCardName = controller.GetPropertyValue ("Caption").ToString();
                        // A missing AdapterRam converts to 0, and the card is then dropped by the
                        // check below. Example: 1073741824 / 1024 / 1024 = 1024.
                        double videoMegabytes = Convert.ToDouble (controller.GetPropertyValue ("AdapterRam")) / 1024 / 1024;
                        videoCard.VideoMemorySize = Convert.ToInt32 (videoMegabytes);
                        // Only adapters reporting memory above zero are listed, so VideoCards can
                        // be empty but never null once this block runs.
                        if (videoMegabytes > 0) {
                            VideoCards.Add (videoCard);
                        }
                    }
                } finally {
                    if (controllerEnumerator != null) {
                        controllerEnumerator.Dispose ();
                    }
                    videoControllers.Dispose ();
                    searcher.Dispose ();
                }
            } catch {
            }
        }

        /// <summary>
        /// Lazy creation has no lock, so two threads racing on first access can each build an
        /// instance.
        /// </summary>
        internal static SystemInfo Instance => _instance ?? (_instance = new SystemInfo());

        public string Language { get; set; }

        public string Platform { get; set; }

        public int CpuCount { get; set; }

		public int CpuSpeed { get; set; }

		public string CpuType {  get; set; }

		public int RamSize { get; set; }

		public List<VideoCard> VideoCards { get; set; }

		public string OsVersion { get; set; }

		public string SystemVirtualization { get; set; }

        public string MacAddress { get; set; }

    }


    class VideoCard
    {
        internal string VideoCardName { get; set; }
        
        internal int VideoMemorySize { get; set; }
    }
}
