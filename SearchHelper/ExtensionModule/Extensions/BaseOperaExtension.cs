/*
 * After the base removal succeeds, this strips every reference to the extension's Clsid from the
 * "install_info" section of metadata.json in the extension's Path, then rewrites that file. Remove
 * parses the file and calls FindTokensToRemove to walk the JSON tree. ValidateTokenToRemove
 * decides which tokens match, and they are only removed once the walk is finished.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SearchHelper.ExtensionModule.Extensions
{
    public class BaseOperaExtension : Extension
    {
        internal string Clsid { get; set; }

        public override bool Remove()
        {
            if (!base.Remove())
            {
                // If the base removal fails, the metadata file is left untouched.
                return false;
            }

            string metafilePath = System.IO.Path.Combine(Path, "metadata.json");

            // If metafile doesn't exist, return true immediately
            if (!File.Exists(metafilePath))
            {
                return true;
            }

            // Query metafile
            string metafile = File.ReadAllText(metafilePath).Trim();

            // Remove entries containing clsid of extension
            JToken metafileContent = JToken.Parse(metafile);
            // If "install_info" is absent, nothing is removed, but the file is still rewritten
            // below.
            JObject contentRoot = metafileContent.Value<JObject>("install_info");

            if (contentRoot != null)
            {
                List<JToken> listToRemove = new List<JToken>();
                FindTokensToRemove(contentRoot, Clsid, listToRemove);
                // Removal happens only after the walk ends, so the tree is never changed while its
                // children are being enumerated.
                listToRemove.ForEach(item => item.Remove());
            }
            
            // Serialize object back and write to file
            File.WriteAllText(metafilePath, JsonConvert.SerializeObject(metafileContent));

            return true;
        }

        private void FindTokensToRemove(JToken token, string clsid, List<JToken> listToRemove)
        {
            foreach (JToken child in token.Children())
            {
                if (!ValidateTokenToRemove(child, clsid, listToRemove))
                {
                    // A matched token is not searched further, because it is removed whole; only
                    // non-matching containers are recursed into.
                    if (child.HasValues) FindTokensToRemove(child, clsid, listToRemove);
                }
            }
        }

        /// <summary>
        /// A match is a string equal to clsid, or a property whose name or string value equals it,
        /// ignoring case. For example, with Clsid "abc", the property "id":"ABC" is removed whole,
        /// and "ABC" inside an array is removed from that array.
        /// </summary>
        private bool ValidateTokenToRemove(JToken token, string clsid, ICollection<JToken> listToRemove)
        {
            if (token.Type == JTokenType.String)
            {
                if (token.Value<string>().Equals(clsid, StringComparison.OrdinalIgnoreCase))
                {
                    listToRemove.Add(token);
                    return true;
                }
            }

            if (token is JProperty property)
            {
                if (property.Name.Equals(clsid, StringComparison.OrdinalIgnoreCase))
                {
                    listToRemove.Add(property);
                    return true;
                }
                else if (property.Value != null)
                {
                    if (property.Value.Type == JTokenType.String)
                    {
                        if (property.Value.Value<string>().Equals(clsid, StringComparison.OrdinalIgnoreCase))
                        {
                            listToRemove.Add(property);
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
