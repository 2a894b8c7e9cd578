using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ElbeTor.DalriTor.UI.Localization {
	/// <summary>
	/// The UI texts, customizable from the outside.
	/// </summary>
	/// <remarks>
	/// This class can be used in multiple ways: by setting the singleton values, as an instance, or as an instance
	/// serialized in a file. To make it compatible with the last method: be careful which annotations you will add.
	/// <c>LoadLocalization</c> loads the texts from the XML files embedded in the assembly.
	/// </remarks>
	public class Texts {

		#region Xml Memebers

		#region Windows titles

		public string WindowTitle_Activation { get; set; }

		#endregion

		#region Buttons titles

		public string ButtonTitle_Quit { get; set; }

		public string ButtonTitle_BuyLicense { get; set; }

		public string ButtonTitle_EnterCode { get; set; }

		public string ButtonTitle_StartTrial { get; set; }

		public string ButtonTitle_ContinueTrial { get; set; }

		public string ButtonTitle_Done { get; set; }

		public string ButtonTitle_Activate { get; set; }

		public string ButtonTitle_TryAgain { get; set; }

		public string ButtonTitle_Cancel { get; set; }

		public string ButtonTitle_KeepUpToDate { get; set; }

		#endregion

		#region Text field placeholders

		public string FieldPlaceholder_Activation { get; set; }

		public string FieldPlaceholder_UserName { get; set; }

		public string FieldPlaceholder_UserEmail { get; set; }

		#endregion

		#region Sections titles

		public string ViewTitle_Welcome { get; set; }

		public string ViewTitle_Trial { get; set; }

		[Ignore(OuterText = true)]
		public string ViewTitle_TimeReminder_PluralForm0 { get; set; }

		[Ignore(OuterText = true)]
		public string ViewTitle_TimeReminder_PluralForm1 { get; set; }

		[Ignore(OuterText = true)]
		public string ViewTitle_TimeReminder_PluralForm2 { get; set; }

		[LocalisationType(Days = true)]
		[Ignore(InnerText = true)]
		public string ViewTitle_DaysReminder_PluralForm0 { get; set; }

		[Ignore(InnerText = true)]
		[LocalisationType(Days = true)]
		public string ViewTitle_DaysReminder_PluralForm1 { get; set; }

		[LocalisationType(Days = true)]
		[Ignore(InnerText = true)]
		public string ViewTitle_DaysReminder_PluralForm2 { get; set; }

		[LocalisationType(Hours = true)]
		[Ignore(InnerText = true)]
		public string ViewTitle_HoursReminder_PluralForm0 { get; set; }

		[Ignore(InnerText = true)]
		[LocalisationType(Hours = true)]
		public string ViewTitle_HoursReminder_PluralForm1 { get; set; }

		[LocalisationType(Hours = true)]
		[Ignore(InnerText = true)]
		public string ViewTitle_HoursReminder_PluralForm2 { get; set; }

		public string ViewTitle_ZeroDaysReminder { get; set; }

		public string ViewTitle_TrialExpired { get; set; }

		public string ViewTitle_Activation { get; set; }

		public string ViewTitle_ActivationExpired { get; set; }

		public string ViewTitle_ActivationError { get; set; }

		public string ViewTitle_ThankYou { get; set; }

		#endregion

		#region Sections descriptions

		public string ViewDescription_Welcome { get; set; }

		public string ViewDescription_ActivationLicenseCaption { get; set; }

		public string ViewDescription_ActivationLicenseDescription { get; set; }

		public string ViewDescription_ActivationAdditionalInfoCaption { get; set; }

		public string ViewDescription_ActivationSuccess { get; set; }

		public string ViewDescription_ActivationExpired { get; set; }

		public string ViewDescription_TrialStart { get; set; }

		public string ViewDescription_ManualTrialContinue { get; set; }

		public string ViewDescription_TimeTrialContinue { get; set; }

		public string ViewDescription_ManualTrialExpired { get; set; }

		public string ViewDescription_TimeTrialExpired { get; set; }

		#endregion

		#endregion

		/// <summary>
		/// The current singleton's instance.
		/// </summary>
		private static Texts _current;

		/// <summary>
		/// The current text definition. If no value, a new instance will be assigned.
		/// </summary>
		public static Texts Current {
			get {
				if (_current != null) {
					return _current;
				}

				// Without LoadLocalization every text of this instance is null.
				_current = new Texts();

				return _current;
			}
		}

		/// <summary>
		/// Try load text configurations for current locale.
		/// </summary>
		public static void LoadLocalization() {

			// Look for the embedded texts file matching the current culture.

			string language = CultureInfo.CurrentCulture.Name.ToLowerInvariant();
			// Default language used when no embedded file matches the current culture.
			string textsLanguage = "en";
			string[] resources = Assembly.GetAssembly(typeof(Texts)).GetManifestResourceNames();

			// Only names of exactly 5 characters, as "en-us", or 2, as "de", are matched; any
			// other culture name, including the invariant empty name, gets the "en" texts.
			if (language.Length == 5) {
				// Full culture name: try it first, then only its language part.

				language = language.Replace("_", "-").ToLowerInvariant();
				string resourceName = string.Format("ElbeTor.DalriTor.UI.Localization.Texts.{0}.xml", language);

				// Resource names are compared without case, because the culture name was lowered
				// and the embedded names may not be.
				if (resources.Any(r => string.Equals(r, resourceName, StringComparison.OrdinalIgnoreCase))) {
					textsLanguage = language;
				} else {
					// Falls back to the language part, so "pt-br" without its own file uses "pt"
					// if present, otherwise "en".
					string shortLanguage = language.Substring(0, 2);
					resourceName = string.Format("ElbeTor.DalriTor.UI.Localization.Texts.{0}.xml", shortLanguage);

					if (resources.Any(r => string.Equals(r, resourceName, StringComparison.OrdinalIgnoreCase))) {
						textsLanguage = shortLanguage;
					}
				}
			} else if (language.Length == 2) {
				// Language only: try it first, then the first culture of the same language.

				string resourceName = string.Format("ElbeTor.DalriTor.UI.Localization.Texts.{0}.xml", language);

				if (resources.Any(r => string.Equals(r, resourceName, StringComparison.OrdinalIgnoreCase))) {
					textsLanguage = language;
				} else {
					for (int i = 0; i < resources.Length; i++) {
						string fileName = resources[i].Replace("ElbeTor.DalriTor.UI.Localization.Texts.", string.Empty);

						// Every resource name of the assembly is scanned, not only the texts
						// files, so a name whose remainder is shorter than 2 characters makes
						// Substring throw; the first match, in manifest order, wins.
						if (fileName.Substring(0, 2) == language) {
							// Takes five characters from the remainder, as "fr-ca" out of
							// "fr-ca.xml"; a two-letter match gives "fr.x", which later finds no
							// resource.
							textsLanguage = fileName.Substring(0, 5);
							break;
						}
					}
				}
			}

			Trace.TraceInformation("Texts language: {0}", textsLanguage);

			XmlSerializer serializer = new XmlSerializer(typeof(Texts));
			string textsResourceName = string.Format("ElbeTor.DalriTor.UI.Localization.Texts.{0}.xml", textsLanguage).ToLowerInvariant();
			// First throws InvalidOperationException when no resource matches, so the fallback
			// "en" file must always be embedded.
			string textsResource = resources.First(r => r.ToLowerInvariant() == textsResourceName);
			Stream fileStream = Assembly.GetAssembly(typeof(Texts)).GetManifestResourceStream(textsResource);

			// Replaces the whole singleton, so values set on Current before this call are lost.
			_current = serializer.Deserialize(fileStream) as Texts;
			fileStream.Close();

			// Fill the product name into the texts.

			var properties = typeof(Texts).GetProperties(BindingFlags.Public | BindingFlags.Instance);

			for (int i = 0; i < properties.Length; i++) {
				var property = properties[i];

				// Properties carrying IgnoreAttribute keep their placeholders untouched, so the
				// reminder texts can still be formatted later with their own arguments.
				if (!property.GetCustomAttributes(typeof(IgnoreAttribute), true).Any()) {
					// A property missing from the XML file stays null here, and ToString then
					// throws a NullReferenceException, so every property without IgnoreAttribute
					// needs a value in each language file.
					string value = property.GetValue(_current, null).ToString();

					// Each text is used as a composite format string with the product name as
					// argument {0}, so a literal brace in a text must be doubled or string.Format
					// throws a FormatException.
					property.SetValue(_current, string.Format(value, Application.ProductName), null);
				}
			}
		}
	}
}
