/*
 * Serializes as a CmpData root holding a name attribute and an elements list of StartupElement
 * entries. Each entry is written with path, arguments, value and SectionString attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using Alvario.Data.Utilities;

namespace Alvario.Modules.Autorun
{
    [XmlRoot("CmpData")]
    public class StartupXmlFile:XmlParser<StartupXmlFile>
    {
        #region private fields
        List<StartupElement> elements;
        #endregion

        #region methods
        internal void Add(StartupElement startupElement)
        {
            this.Elements.Add(startupElement);
        }

        #endregion
        #region properties

        [XmlArray("elements")]
        public List<StartupElement> Elements
        {
            // Created on first access, so Add never meets a null list.
            get { return this.elements ?? (this.elements = new List<StartupElement>()); }
            set { this.elements = value; }
        }

        [XmlAttribute("name")]
        public string Name { get; set; }
        #endregion
    }
}
