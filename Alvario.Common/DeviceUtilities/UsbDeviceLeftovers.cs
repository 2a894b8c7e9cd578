/*
 * Describes leftover files and directories for XML serialization, each entry holding a path and a
 * SearchOption, with both lists created empty so neither is null unless a setter assigns null.
 */
namespace Alvario.Common.DeviceUtilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;

    [Serializable]
    public class UsbDeviceLeftovers
    {
        public UsbDeviceLeftovers()
        {
            Files = new List<UsbDeviceLeftover>();
            Directories = new List<UsbDeviceLeftover>();
        }
        /// <summary>
        /// XmlElement without a wrapper element writes each entry as a repeated File element
        /// directly under the root.
        /// </summary>
        [XmlElement(ElementName = "File")]
        public List<UsbDeviceLeftover> Files { get; set; }

        [XmlElement(ElementName = "Directory")]
        public List<UsbDeviceLeftover> Directories { get; set; }
    }

    [Serializable]
    public class UsbDeviceLeftover
    {
        /// <summary>
        /// Used by XmlSerializer; SearchOption then stays at its zero value, TopDirectoryOnly.
        /// </summary>
        public UsbDeviceLeftover()
        {
            
        }

        public UsbDeviceLeftover(string path, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            Path = path;
            SearchOption = searchOption;
        }
        public string Path { get; set; }

        public SearchOption SearchOption { get; set; }
    }
}
