using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ElbeTor.TormeBex.RSS
{
    /// <summary>
    /// The update feed: an RSS 2.0 document whose channel holds one item per release.
    /// </summary>
    public class XMLRss
    {
        public XMLRss()
        {
            Items = new List<XMLItem>();
            enclosureList = new List<XMLRssEnclosure>();
        }

        public string Title { get; set; }

        public List<XMLItem> Items { get; private set; }

        /// <summary>
        /// The installer of each item that has an enclosure, in feed order.
        /// </summary>
        public List<XMLRssEnclosure> enclosureList { get; private set; }

        public static XMLRss Deserialize(Stream stream)
        {
            var document = new XmlDocument();
            document.Load(stream);

            var rss = new XMLRss();
            var title = document.SelectSingleNode("/rss/channel/title");
            rss.Title = title != null ? title.InnerText : string.Empty;
            foreach (XmlNode node in document.SelectNodes("/rss/channel/item"))
            {
                var item = new XMLItem(node);
                rss.Items.Add(item);
                if (item.Enclosure != null)
                    rss.enclosureList.Add(new XMLRssEnclosure(item.Enclosure.URL, item.Enclosure.FileName, item.Enclosure.DsaSignature, item));
            }
            return rss;
        }
    }

    /// <summary>
    /// An item's installer: where it is downloaded from, the name it is saved under and its DSA signature (base64).
    /// </summary>
    public class XMLRssEnclosure
    {
        public XMLRssEnclosure(string url, string fileName, string dsaSignature, XMLItem item = null)
        {
            Item = item;
            this.url = url;
            this.fileName = fileName;
            this.dsaSignature = dsaSignature;
        }

        public string url { get; private set; }

        public string fileName { get; private set; }

        public string dsaSignature { get; private set; }

        /// <summary>
        /// The feed item the installer belongs to.
        /// </summary>
        public XMLItem Item { get; private set; }
    }
}
