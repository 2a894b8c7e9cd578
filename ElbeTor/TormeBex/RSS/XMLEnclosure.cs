using System;
using System.Xml;

namespace ElbeTor.TormeBex.RSS
{
	public class XMLEnclosure
	{
		private XmlNode node;

		public XMLEnclosure(XmlNode xmlNode)
		{
			node = xmlNode;
		}

		private string GetAttributeValue(string attributeName, string source)
		{
			// Offsets are found in the node's text but applied to source; callers pass that same
			// text so the two agree.
			int start = node.OuterXml.IndexOf(attributeName, StringComparison.Ordinal);
			// A missing attribute gives an empty string rather than an error.
			if (start < App.ConstantTable.Get(56))
			{
				return string.Empty;
			}
			start += attributeName.Length;
			// The value runs from just after the attribute name up to the next delimiter found
			// from that point.
			int end = node.OuterXml.IndexOf(App.StringTable.Get(85), start, StringComparison.Ordinal);
			return source.Substring(start, end - start);
		}

		public string EnclosureRealVersion
		{
			get
			{
				string version = GetAttributeValue(App.StringTable.Get(88), node.OuterXml);
				int cut = App.ConstantTable.Get(60);
				int i = App.ConstantTable.Get(64);
				// Scan for the first letter; the version is the text before it, or the whole
				// text if there is none.
				while (i < version.Length)
				{
					if (char.IsLetter(version[i]))
					{
						cut = i;
						break;
					}
					i += App.ConstantTable.Get(68);
				}
				if (cut != App.ConstantTable.Get(72))
				{
					return version.Substring(App.ConstantTable.Get(76), cut);
				}
				return version;
			}
		}

		public string DsaSignature
		{
			get
			{
				return GetAttributeValue(App.StringTable.Get(123), node.OuterXml);
			}
		}

		public string URL
		{
			get
			{
				return GetAttributeValue(App.StringTable.Get(168), node.OuterXml);
			}
		}

		public string FileName
		{
			get
			{
				// The file name is taken as the part of the URL after the located marker, trimmed
				// at both ends.
				int marker = URL.LastIndexOf(App.StringTable.Get(179), StringComparison.Ordinal);
				if (marker > App.ConstantTable.Get(80))
				{
					return URL.Substring(marker + App.ConstantTable.Get(84), URL.Length - marker - App.ConstantTable.Get(88));
				}
				// Without a marker in the URL, a fixed slice of a new GUID is used as the name.
				return Guid.NewGuid().ToString().Substring(App.ConstantTable.Get(92), App.ConstantTable.Get(96));
			}
		}

		public string Length
		{
			get
			{
				return GetAttributeValue(App.StringTable.Get(182), node.OuterXml);
			}
		}

		public string Tag
		{
			get
			{
				return GetAttributeValue(App.StringTable.Get(199), node.OuterXml);
			}
		}

		public bool EnclosureIsBeta
		{
			get
			{
				string version = GetAttributeValue(App.StringTable.Get(88), node.OuterXml);
				int i = App.ConstantTable.Get(100);
				// Uses the same letter test as EnclosureRealVersion, so any letter marks the
				// enclosure as a pre-release.
				while (i < version.Length)
				{
					if (char.IsLetter(version[i]))
					{
						return App.ConstantTable.Get(104) != 0;
					}
					i += App.ConstantTable.Get(108);
				}
				return App.ConstantTable.Get(112) != 0;
			}
		}

		public string Key
		{
			get
			{
				return GetAttributeValue(App.StringTable.Get(226), node.OuterXml);
			}
		}
	}
}
