/*
 * Wraps one RSS item node and reads its fields on demand: every property runs a fresh XPath query
 * against that node, so nothing is cached and later changes to the node show up on the next read.
 * Extension elements under the "dmext" prefix are resolved through a namespace manager built once
 * in the constructor. A missing element yields an empty string, null for Enclosure, or false for
 * IsBeta. Version and beta state come from the enclosure when there is one, and otherwise from the
 * item's own realVersion element, and equality compares only that version.
 */
using System;
using System.Linq;
using System.Xml;

namespace ElbeTor.TormeBex.RSS
{
    public class XMLItem
    {
        private XmlNode mNode = null;
        /// <summary>
        /// Maps the "dmext" prefix used in the extension queries. Unprefixed queries such as
        /// "title" do not go through it and match only elements in no namespace.
        /// </summary>
        private XmlNamespaceManager mNameSpaceManager = null;

        public XMLItem(XmlNode xmlNode)
        {
            mNode = xmlNode;

            // The name table comes from the node's owning document, so the node passed in must
            // belong to a document.
            mNameSpaceManager = new XmlNamespaceManager(mNode.OwnerDocument.NameTable);
            mNameSpaceManager.AddNamespace("dmext", "http://www.feedvendor.example/DTD/MiroTra/RSS20Ext/1.1");
        }

        public string Title
        {
            get
            {
                var node = mNode.SelectSingleNode("title");

                if (node != null)
                {
                    return node.InnerText;
                }

                return string.Empty;
            }
        }

        public string PubDate
        {
            get
            {
                var node = mNode.SelectSingleNode("pubDate");

                if (node != null)
                {
                    return node.InnerText;
                }

                return string.Empty;
            }
        }

        public string Description
        {
            get
            {
                var node = mNode.SelectSingleNode("description");

                if (node != null)
                {
                    return node.InnerText;
                }

                return string.Empty;
            }
        }


        public string MinimumSystemVersion
        {
            get
            {
                var node = mNode.SelectSingleNode("dmext:minSystemVersion", mNameSpaceManager);

                if (node != null)
                {
                    return node.InnerText;
                }

                return string.Empty;
            }
        }

        public string ReleaseNotesLink
        {
            get
            {
                // The link is picked in four steps: an exact match on the culture name, then a
                // match on its language prefix, then "en-US", then the first link in document
                // order. For a "fr-CA" culture this tries "fr-CA", then any "fr…" link, then
                // "en-US".
                var nodes = mNode.SelectNodes("dmext:releaseNotesLink", mNameSpaceManager);

                XmlNode item = null;
                string attributeName = "xml:lang";
                // Turns the current culture into a tag such as "de-DE", so it can be compared with
                // the xml:lang attribute values.
                string languageCode = System.Globalization.CultureInfo.CurrentCulture.ToString().Replace("_", "-");

                // The matches are copied into an array once, so the later searches can scan the
                // same list again.
                var items = nodes.Cast<XmlNode>().ToArray();

                item = items.FirstOrDefault(x => 
                (x != null) && (x.Attributes != null) &&
                (x.Attributes.GetNamedItem(attributeName) != null) && 
                (string.Equals(x.Attributes.GetNamedItem(attributeName).Value, languageCode)));

                if (item == null)
                {
                    // Next, any link whose language starts with the culture's first two letters,
                    // so "de-DE" can fall back to a "de-AT" or "de" entry. The invariant culture
                    // has no letters, so any link with a language matches.
                    languageCode = languageCode.Substring(0, Math.Min(2, languageCode.Length));
                    item = items.FirstOrDefault(x =>
                        (x.Attributes.GetNamedItem(attributeName) != null) &&
                        (x.Attributes.GetNamedItem(attributeName).Value.StartsWith(languageCode)));
                }

                if (item == null)
                {
                    item = items.FirstOrDefault(x => (x.Attributes.GetNamedItem(attributeName) != null) &&
                        (x.Attributes.GetNamedItem(attributeName).Value.Equals("en-US")));
                }

                if (item == null)
                {
                    // This step ignores the language completely and takes the first link element,
                    // if any.
                    item = mNode.SelectSingleNode("dmext:releaseNotesLink", mNameSpaceManager);
                }

                if (item != null)
                {
                    return item.InnerText;
                }

                return string.Empty;
            }
        }

        public XMLEnclosure Enclosure
        {
            get
            {
                if (mNode.SelectSingleNode("enclosure") != null)
                {
                    // A new wrapper is built on every read, so callers that use it more than once
                    // build several objects.
                    return new XMLEnclosure(mNode.SelectSingleNode("enclosure"));
                }
                return null;
            }
        }


        public string Link
        {
            get
            {
                var node = mNode.SelectSingleNode("link");

                if (node != null)
                {
                    return node.InnerText;
                }

                return string.Empty;
            }
        }

        public string RealVersion
        {
            get
            {
                // When an enclosure exists, its version takes precedence and the dmext:realVersion
                // element is never read.
                if (Enclosure != null)
                {
                    return Enclosure.EnclosureRealVersion;
                }

                var node = mNode.SelectSingleNode("dmext:realVersion", mNameSpaceManager);

                string realVersion = node == null ? string.Empty : node.InnerText;

                // The text is cut before its first letter, so "1.2.3b4" gives "1.2.3". A findPos
                // of 0 means no cut, and the full text is returned.
                int findPos = 0;
                int i = 0;

                while (i < realVersion.Length)
                {
                    char c = realVersion[i];

                    if (Char.IsLetter(c))
                    {
                        findPos = i;
                        break;
                    }

                    i += 1;
                }

                // A letter at position 0 also leaves findPos at 0, so "b4" is returned whole
                // instead of as an empty string.
                if (findPos != 0)
                {
                    return realVersion.Substring(0, findPos);
                }

                return realVersion;
            }
        }

        public bool IsBeta
        {
            get
            {
                if (Enclosure != null)
                {
                    // The enclosure decides the beta state whenever it is present, just as it does
                    // for RealVersion.
                    return Enclosure.EnclosureIsBeta;
                }

                var node = mNode.SelectSingleNode("dmext:realVersion", mNameSpaceManager);

                if (node == null)
                {
                    return false;
                }

                string realVersion = node.InnerText;

                // A letter anywhere marks the entry as beta, as in "1.2.3b4". A missing node or a
                // text of digits and dots gives false.
                int i = 0;

                while (i < realVersion.Length)
                {
                    char c = realVersion[i];
                    if (Char.IsLetter(c))
                    {
                        return true;
                    }
                    i += 1;
                }
                return false;
            }
        }

        public override bool Equals(object obj)
        {
            // Two items are equal when their cut version strings match ordinally, whatever their
            // titles or links. So "1.2.3b4" and "1.2.3" count as equal.
            if ((obj != null) && (obj as XMLItem != null))
                return string.Equals(((XMLItem)obj).RealVersion, RealVersion);
            return false;
        }
    }
}
