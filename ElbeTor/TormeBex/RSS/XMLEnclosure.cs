using System.Xml;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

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
			int num = App.DefaultHolder142.Call(App.Holder016.Call(node), attributeName);
			// A missing attribute gives an empty string rather than an error.
			if (num < App.ConstantTable.Get(56))
			{
				return string.Empty;
			}
			num += App.Holder047.Call(attributeName);
			// The value runs from just after the attribute name up to the next delimiter found
			// from that point.
			int num2 = App.SharedHolder064.Call(App.Holder016.Call(node), App.StringTable.Get(85), num);
			return App.InstanceHolder072.Call(source, num, num2 - num);
		}

		public string EnclosureRealVersion
		{
			get
			{
				string text = GetAttributeValue(App.StringTable.Get(88), App.Holder016.Call(node));
				int num = App.ConstantTable.Get(60);
				int num2 = App.ConstantTable.Get(64);
				// Scan for the first character that passes the test; the version is the text
				// before it, or the whole text if none passes.
				while (num2 < App.Holder047.Call(text))
				{
					if (App.InstanceHolder125.Invoke(App.Holder072.Call(text, num2)))
					{
						num = num2;
						break;
					}
					num2 += App.ConstantTable.Get(68);
				}
				if (num != App.ConstantTable.Get(72))
				{
					return App.InstanceHolder072.Call(text, App.ConstantTable.Get(76), num);
				}
				return text;
			}
		}

		public string DsaSignature
		{
			get
			{
				return GetAttributeValue(App.StringTable.Get(123), App.Holder016.Call(node));
			}
		}

		public string URL
		{
			get
			{
				return GetAttributeValue(App.StringTable.Get(168), App.Holder016.Call(node));
			}
		}

		public string FileName
		{
			get
			{
				// The file name is taken as the part of the URL after the located marker, trimmed
				// at both ends.
				int num = App.Holder079.Call(App.SharedAndInstanceHolder134.Invoke(this), App.StringTable.Get(179));
				if (num > App.ConstantTable.Get(80))
				{
					return App.InstanceHolder072.Call(App.SharedAndInstanceHolder134.Invoke(this), num + App.ConstantTable.Get(84), App.Holder047.Call(App.SharedAndInstanceHolder134.Invoke(this)) - num - App.ConstantTable.Get(88));
				}
				// Without a marker in the URL, a fixed slice of a generated value is used as the
				// name.
				return App.InstanceHolder072.Call(App.SingletonHolder043.Invoke().ToString(), App.ConstantTable.Get(92), App.ConstantTable.Get(96));
			}
		}

		public string Length
		{
			get
			{
				return GetAttributeValue(App.StringTable.Get(182), App.Holder016.Call(node));
			}
		}

		public string Tag
		{
			get
			{
				return GetAttributeValue(App.StringTable.Get(199), App.Holder016.Call(node));
			}
		}

		public bool EnclosureIsBeta
		{
			get
			{
				string text = GetAttributeValue(App.StringTable.Get(88), App.Holder016.Call(node));
				int num = App.ConstantTable.Get(100);
				// Uses the same character test as EnclosureRealVersion, so any such character
				// marks the enclosure as a pre-release.
				while (num < App.Holder047.Call(text))
				{
					if (App.InstanceHolder125.Invoke(App.Holder072.Call(text, num)))
					{
						return App.ConstantTable.Get(104) != 0;
					}
					num += App.ConstantTable.Get(108);
				}
				return App.ConstantTable.Get(112) != 0;
			}
		}

		public string Key
		{
			get
			{
				return GetAttributeValue(App.StringTable.Get(226), App.Holder016.Call(node));
			}
		}
	}
}
