/*
 * Supplies the UI strings for the update dialogs from an XML resource embedded in the assembly,
 * chosen by the current UI culture. LoadLocalization picks a language code (falling back to "en"),
 * deserializes the matching resource into a new Texts, stores it in the shared static _current,
 * and then converts literal \n sequences in the string properties. Current returns that shared
 * instance. LoadLocalization must therefore run before Current is read, or callers get a lazily
 * created instance whose strings are all null.
 */
namespace ElbeTor.TormeBex.UI.Localization
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Serialization;

    public class Texts
    {
        /// <summary>
        /// Shared instance returned by Current. Each LoadLocalization call replaces the whole
        /// object, so references taken earlier keep the old strings.
        /// </summary>
        private static Texts _current;

        /// <summary>
        /// XmlSerializer in LoadLocalization builds the deserialized object through this public
        /// parameterless constructor.
        /// </summary>
        public Texts()
        {
        }

        public static Texts Current
        {
            get
            {
                if (_current != null)
                {
                    return _current;
                }

                // Nothing loaded yet: hand out a blank instance whose properties stay null until
                // LoadLocalization replaces it.
                _current = new Texts();
                return _current;
            }
        }

        public static void LoadLocalization()
        {
            var languageName = CultureInfo.CurrentUICulture.Name;
            // Default kept when the culture name is neither 2 nor 5 characters long or no resource
            // matches. For example, an empty culture name stays on "en".
            var langCode = "en";

            string[] allFiles = typeof(Texts).Assembly.GetManifestResourceNames();
            // A five-character name such as "fr-CA" first tries Texts_fr-CA.xml, then the neutral
            // Texts_fr.xml built from its first two letters.
            if (languageName.Length == 5)
            {
                string testName = "ElbeTor.Sources.TormeBex.UI.Localization.Texts_" + languageName + ".xml";
                bool anyFull = allFiles.Contains(testName);
                if (anyFull)
                {
                    langCode = languageName;
                }
                else
                {
                    string shortLang = languageName.Substring(0, 2);
                    testName = "ElbeTor.Sources.TormeBex.UI.Localization.Texts_" + shortLang + ".xml";
                    bool anyShort = allFiles.Contains(testName);
                    if (anyShort)
                    {
                        langCode = shortLang;
                    }
                }
            }
            else if (languageName.Length == 2)
            {
                string testName = "ElbeTor.Sources.TormeBex.UI.Localization.Texts_" + languageName + ".xml";
                bool any = allFiles.Contains(testName);
                if (any)
                {
                    langCode = languageName;
                }
                else
                {
                    // No exact neutral resource, so take the first resource, in
                    // GetManifestResourceNames order, whose stripped suffix begins with these two
                    // letters. For example, "de" would become "de-DE" if Texts_de-DE.xml is
                    // embedded.
                    foreach (string fileName in allFiles)
                    {
                        string name = fileName.Replace("ElbeTor.Sources.TormeBex.UI.Localization.Texts_", String.Empty).Replace(".xml", "");
                        if (languageName == name.Substring(0, 2))
                        {
                            langCode = name;
                            break;
                        }
                    }
                }
            }

            // The same prefix as in the lookups above, so the chosen code maps directly to an
            // embedded resource name.
            string resourceName = "ElbeTor.Sources.TormeBex.UI.Localization.Texts_" + langCode + ".xml";
            Stream stream = typeof(Texts).Assembly.GetManifestResourceStream(resourceName);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(Texts));
            _current = (Texts)xmlSerializer.Deserialize(stream);
            stream.Close();

            // The XML stores line breaks as the two characters \n. Every public instance property
            // except those marked Ignore gets them turned into real newlines, and each such
            // property must be a string.
            var props = typeof(Texts).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            // Runs on the freshly deserialized instance, so the conversion happens once per load.
            for (var i = 0; i < props.Length; i++)
            {
                PropertyInfo propertyInfo = props[i];
                if (!propertyInfo.GetCustomAttributes(typeof(IgnoreAttribute), true).Any())
                {
                    string value = (string)propertyInfo.GetValue(_current, null);
                    propertyInfo.SetValue(_current, value.Replace(@"\n", "\n"), null);
                }
            }
        }

        public string WindowTitle_Updates { get; set; }

        public string ButtonTitle_OK { get; set; }

        public string ButtonTitle_Close { get; set; }

        public string ButtonTitle_Cancel { get; set; }

        public string ButtonTitle_SkipThisVersion { get; set; }

        public string ButtonTitle_RemindMeLater { get; set; }

        public string ButtonTitle_InstallUpdate { get; set; }

        public string ButtonTitle_MoreInfo { get; set; }

        public string LatestVersionState_YouHaveLateste { get; set; }

        public string CheckUpdates_MainText { get; set; }

        public string ReleaseNotes_NewVersion { get; set; }

        /// <summary>
        /// Left out of the newline conversion, so this text keeps its \n sequences exactly as
        /// stored in the XML.
        /// </summary>
        [Ignore]
        public string ReleaseNotes_Description { get; set; }

        public string ReleaseNotes_Label { get; set; }

        public string ReleaseNotes_Downloading { get; set; }

        public string ReleaseNotes_AutoCheck { get; set; }

        public string Errors_DownloadError { get; set; }

        public string Errors_DownloadValidationError { get; set; }

        public string Errors_CheckError { get; set; }

        public string Errors_NoInternetConnectionError { get; set; }

        public string Errors_GuestPermissions { get; set; }

        public string Errors_CouldNotRunUpdate { get; set; }
    }
}
