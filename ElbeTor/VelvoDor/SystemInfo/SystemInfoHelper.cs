/*
 * JSON shapes for the system description that DMSysInfo serializes. Properties are internal, and
 * each JsonProperty attribute makes Json.NET include the property under the given snake_case name.
 * SystemInfoHelper nests one cpuInfo and a list of gpuInfo entries.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Management;

namespace ElbeTor.VelvoDor.SystemInfo
{
    [Newtonsoft.Json.JsonObject("cpu")]
    class cpuInfo {
        [Newtonsoft.Json.JsonProperty("type")]
        internal string type { get; set; }
        [Newtonsoft.Json.JsonProperty("frequency")]
        internal int frequency { get; set; }
        [Newtonsoft.Json.JsonProperty("core_count")]
        internal int core_count { get; set; }
        [Newtonsoft.Json.JsonProperty("thread_count")]
        internal int thread_count { get; set; }
    }

    [Newtonsoft.Json.JsonObject("gpu")]
    class gpuInfo
    {
        [Newtonsoft.Json.JsonProperty("model")]
        internal string model { get; set; }
        [Newtonsoft.Json.JsonProperty("vram")]
        internal int vram { get; set; }
        /// <summary>
        /// 1 for the card listed first, 0 for the others, as set by DMSysInfo.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("in_use")]
        internal int in_use { get; set; }
    }

    [Newtonsoft.Json.JsonObject]
    class SystemInfoHelper
    {

        [Newtonsoft.Json.JsonProperty("os_family")]
        internal string os_family { get; set; }

        [Newtonsoft.Json.JsonProperty("os_version")]
        internal string os_version { get; set; }

        [Newtonsoft.Json.JsonProperty("os_locale")]
        internal string os_locale { get; set; }

        [Newtonsoft.Json.JsonProperty("device")]
        internal string device { get; set; }

        [Newtonsoft.Json.JsonProperty("ram")]
        internal int ram { get; set; }

        [Newtonsoft.Json.JsonProperty("cpu")]
        internal cpuInfo cpu { get; set; }

        [Newtonsoft.Json.JsonProperty("gpu")]
        internal List<gpuInfo> gpu { get; set; }

        /// <summary>
        /// The list is created up front so callers can Add GPUs without a null check; with no cards
        /// it serializes as an empty array.
        /// </summary>
        public SystemInfoHelper()
        {
            gpu = new List<gpuInfo>();
        }
    }
}
