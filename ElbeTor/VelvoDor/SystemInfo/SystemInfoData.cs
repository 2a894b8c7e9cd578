/*
 * Gathers hardware and OS facts once into a lazily created shared instance: CPU count, platform,
 * OS version, virtualization, MAC address, RAM, UI language, CPU speed and name, and video cards.
 * Each probe sits in its own try/catch, so a failing probe leaves its property at its default
 * (null or 0) while the others still fill in. HeaderHelper reads this instance for the identifier
 * and sysinfo headers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Management;

using System.Globalization;

namespace ElbeTor.VelvoDor.SystemInfo
{
    class SystemInfoData
    {
        private static SystemInfoData current;
        internal static SystemInfoData Current
        {
            get
            {
                // Built on first access and reused afterwards, so later hardware changes are not
                // seen during the process lifetime.
                return current ?? (current = new SystemInfoData());
            }
        }

        public string Language { get; set; }
        public string Platform { get; set; }

        public int CpuCount { get; set; }
        public int CpuSpeed { get; set; }
        public string CpuType { get; set; }

        public int RamSize { get; set; }
        public List<VideoCard> VideoCards { get; set; }

        public string OsVersion { get; set; }

        public string SystemVirtualization { get; set; }

        public string MacAddress { get; set; }

        private SystemInfoData()
        {
            this.CpuCount = Environment.ProcessorCount;

            try
            {
                this.Platform = SystemInfo.OsPlatform.ToString();
            }
            catch (Exception)
            {
            }

            try
            {
                this.OsVersion = ElbeTor.VelvoDor.SystemInfo.ReadableOSVersion.GetOsVersion(SystemInfo.OsVersion);
            }
            catch (Exception)
            {
            }

            try
            {
                this.SystemVirtualization = SystemInfo.SystemVirtualization.ToString();
            }
            catch (Exception)
            {
            }

            try
            {
                // Takes the interface with the lowest Id among those reporting a non-empty
                // physical address. First throws on an empty sequence, which the catch absorbs,
                // leaving MacAddress null.
                NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(i => !string.IsNullOrEmpty(i.GetPhysicalAddress().ToString()))
                    .OrderBy(i => i.Id)
                    .First();

                if (nic != null)
                {
                    // Formats each address byte as two uppercase hex digits joined by colons, for
                    // example "0A:1B:2C:3D:4E:5F".
                    this.MacAddress = string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
                }
            }
            catch (Exception)
            {
            }


            try
            {
                // The total is divided by 1024 twice and rounded up, so any fractional remainder
                // counts as one more unit.
                Double memory = (ElbeTor.VelvoDor.SystemInfo.SystemInfo.GetTotalPhysicalMemory() / 1024.0 / 1024.0);
                this.RamSize = (int)Math.Ceiling(memory);
            }
            catch (Exception)
            {

            }

            try
            {
                Language = System.Globalization.CultureInfo.CurrentUICulture.Name;
            }
            catch (Exception) { }

            try
            {

                RegistryKey key = null;
                try
                {
                    key = Registry.LocalMachine.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0");
                    if (key != null)
                    {
                        var cpuSpeed = key.GetValueNames().Contains("~MHz") ? key.GetValue("~MHz") : null;
                        // The "~MHz" value is read from the first processor's registry key, and a
                        // missing value gives a speed of 0.
                        this.CpuSpeed = (cpuSpeed == null) ? 0 : (int)cpuSpeed;
                        this.CpuType = (key.GetValue("ProcessorNameString")).ToString();
                        key.Close();
                    }
                }
                catch { if (key != null) key.Close(); }
            }
            catch (Exception)
            {
            }

            try
            {
                this.VideoCards = new List<VideoCard>();
                using (var mos = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
                using (var items = mos.Get())
                {
                    foreach (var item in items)
                    {
                        VideoCard video = new VideoCard();
                        video.VideoCardName = item["Caption"].ToString();

                        // AdapterRAM goes through the same divide-by-1024-twice rounding, and only
                        // cards with a positive result are listed.
                        Double memory = (Convert.ToUInt32(item["AdapterRAM"]) / 1024.0 / 1024.0);
                        video.VideoMemorySize = (int)Math.Ceiling(memory);

                        if (memory > 0)
                        {
                            VideoCards.Add(video);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
