/*
 * Chooses a culture name for which the given assembly holds an embedded
 * "{assemblyName}.{culture}.xml" resource, falling back to "en". A five-char request such as
 * "zh_CN" is normalized to "zh-cn" and tried whole, then as its two-letter language. A two-letter
 * request is tried whole, then matched against the first two chars of any resource's culture,
 * which yields a five-char culture. Requests of any other length return "en".
 */
using System;
using System.Linq;

using System.Reflection;

namespace ElbeTor.VelvoDor.Localization
{
    class LocaleFinder
    {
        public static string Find(string settingsLocalization, string assemblyName, Assembly assemblyWithLocale)
        {
            string requested = settingsLocalization.ToLower();
            string culture = "en";
            string[] resNames = assemblyWithLocale.GetManifestResourceNames();
            if (requested.Length == 5)
            {
                // Resource names are compared case-sensitively, so resources must be named with
                // lowercase culture codes like "app.zh-cn.xml" to match.
                requested = requested.Replace("_", "-").ToLower();
                string fileName = string.Format("{0}.{1}.xml", assemblyName, requested);
                if (resNames.Contains(fileName))
                {
                    culture = requested;
                }
                else
                {
                    string language = requested.Substring(0, 2);
                    fileName = string.Format("{0}.{1}.xml", assemblyName, language);
                    if (resNames.Contains(fileName))
                    {
                        culture = language;
                    }
                }
            }
            else if (requested.Length == 2)
            {
                string fileName = string.Format("{0}.{1}.xml", assemblyName, requested);
                if (resNames.Contains(fileName))
                { culture = requested; }
                else
                {
                    foreach (string name in resNames)
                    {
                        // Strips the assembly prefix, so "app.pt-br.xml" becomes "pt-br.xml"; for
                        // a request "pt", the first five chars "pt-br" are returned.
                        string resourceCulture = name.Replace(string.Format("{0}.", assemblyName), string.Empty);
                        if (resourceCulture.Substring(0, 2) == requested)
                        {
                            culture = resourceCulture.Substring(0, 5);
                            break;
                        }
                    }
                }
            }

            return culture;
        }
    }
}
