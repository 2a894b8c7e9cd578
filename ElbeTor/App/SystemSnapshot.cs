using Newtonsoft.Json;
using System.Collections.Generic;

namespace App
{
	/// <summary>
	/// JSON names come from these attributes, so renaming the C# properties leaves the output
	/// unchanged.
	/// </summary>
	[JsonObject("cpu")]
	class CpuInfo
	{
		[JsonProperty("type")]
		internal string type { get; set; }

		[JsonProperty("frequency")]
		internal int frequency { get; set; }

		[JsonProperty("core_count")]
		internal int core_count { get; set; }

		[JsonProperty("thread_count")]
		internal int thread_count { get; set; }
	}

	[JsonObject("gpu")]
	class GpuInfo
	{
		[JsonProperty("model")]
		internal string model { get; set; }

		[JsonProperty("vram")]
		internal int vram { get; set; }

		[JsonProperty("in_use")]
		internal int in_use { get; set; }
	}

    [JsonObject]
	class SystemSnapshot
	{
		[JsonProperty("os_family")]
		internal string os_family { get; set; }

		[JsonProperty("os_version")]
		internal string os_version { get; set; }

		[JsonProperty("os_locale")]
		internal string os_locale { get; set; }

		[JsonProperty("device")]
		internal string device { get; set; }

		[JsonProperty("ram")]
		internal int ram { get; set; }

		[JsonProperty("cpu")]
		internal CpuInfo cpu { get; set; }

		[JsonProperty("gpu")]
		internal List<GpuInfo> gpu { get; set; }

		/// <summary>
		/// gpu starts as an empty list so it serializes as [] rather than null when no cards are
		/// added.
		/// </summary>
		public SystemSnapshot()
		{
			gpu = new List<GpuInfo>();
		}
	}
}
