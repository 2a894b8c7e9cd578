namespace ElbeTor.FensaNor.UI.Localization
{
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Serialization;
    using ElbeTor.VelvoDor.Localization;

    /// <summary>
    /// Captions and messages of the feedback dialog; XmlSerializer fills its public properties from
    /// one embedded Texts.&lt;code&gt;.xml resource, chosen by the UI culture, English otherwise.
    /// </summary>
    public class Texts
    {
        private const string ResourcePrefix = "ElbeTor.Sources.FensaNor.UI.Localization.Texts";

        private static Texts _current;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to build instances.
        /// </summary>
        public Texts()
        {
        }

        /// <summary>
        /// Loads the texts on first use.
        /// </summary>
        public static Texts Current
        {
            get
            {
                if (_current == null)
                {
                    LoadLocalization();
                }

                return _current;
            }
        }

        public static void LoadLocalization()
        {
            // "de-AT" takes Texts.de-at.xml, else Texts.de.xml, else English.
            var langCode = LocaleFinder.Find(CultureInfo.CurrentUICulture.Name, ResourcePrefix, typeof(Texts).Assembly);

            using (Stream stream = typeof(Texts).Assembly.GetManifestResourceStream(ResourcePrefix + "." + langCode + ".xml"))
            {
                _current = (Texts)new XmlSerializer(typeof(Texts)).Deserialize(stream);
            }

            // The XML stores line breaks as the two characters \n. Properties marked Ignore keep
            // them as written.
            foreach (PropertyInfo propertyInfo in typeof(Texts).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                var value = (string)propertyInfo.GetValue(_current, null);
                if (value != null && !propertyInfo.GetCustomAttributes(typeof(IgnoreAttribute), true).Any())
                {
                    propertyInfo.SetValue(_current, value.Replace(@"\n", "\n"), null);
                }
            }
        }

        public string WindowTitleStringValue_Feedback { get; set; }

        public string WindowTitleStringValue_CrashReport { get; set; }

        public string TextViewStringValue_FeedbackForm { get; set; }

        public string TextViewStringValue_CrashReportForm { get; set; }

        public string TextFieldStringValue_FeedbackDescription { get; set; }

        public string TextFieldStringValue_CrashReportDescription { get; set; }

        public string TextViewPlaceholderString_Feedback { get; set; }

        public string TextViewPlaceholderString_CrashReport { get; set; }

        public string ButtonTitle_SendFeedback { get; set; }

        public string ButtonTitle_SendReport { get; set; }

        public string ButtonTitle_SendRequest { get; set; }

        public string ButtonTitle_Stop { get; set; }

        public string ButtonTitle_Continue { get; set; }

        public string ButtonTitle_TryAgain { get; set; }

        public string ButtonTitle_DiscardAndClose { get; set; }

        public string ButtonTitle_SaveAndClose { get; set; }

        public string ButtonTitle_OK { get; set; }

        public string Error_FileIssue_Deleted { get; set; }

        public string Error_FileIssue_Large { get; set; }

        public string Error_Internet { get; set; }

        public string Error_Restored { get; set; }
    }
}
