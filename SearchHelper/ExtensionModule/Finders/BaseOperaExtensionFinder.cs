using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Common.Helpers.UninstallList;
using SearchHelper.ExtensionModule.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SearchHelper.ExtensionModule.Finders
{
	public class BaseOperaExtensionFinder<TExtensionType> : ExtensionFinder where TExtensionType : BaseOperaExtension, new()
	{
		private readonly ExtensionHolder extensionHolder;

		private readonly string fullBrowserName;

		public override event Action<Extension> ExtensionFound;

		public override event Action<Extension> ExtensionRemoved;

		protected BaseOperaExtensionFinder(string fullBrowserName, string extensionHolderName, BrowserName extensionFinderBrowserName)
		{
			this.fullBrowserName = fullBrowserName;
			BrowserInfo browserInfo = SystemUninstallListHelper.GetBrowserInfo(extensionFinderBrowserName, UninstallListScopeType.ForAllScope);
			extensionHolder = new ExtensionHolder
			{
				Name = extensionHolderName,
				ProcessName = "opera",
				InstallLocation = browserInfo.InstallLocation
			};
		}

		public override void Clean()
		{
			base.Clean();
			try
			{
				for (int i = 0; i < base.Results.Count; i++)
				{
					Extension extension = base.Results[i];
					if (extension.Entry == null)
					{
						continue;
					}
					// Settings are edited and the extension is reported as removed only after
					// Remove() succeeds.
					if (MustExtensionBeDeleted(extension) && extension.Remove())
					{
						DeleteFromSettings(extension);
						base.Results.RemoveAt(i);
						// Steps back so the item shifted into slot i after RemoveAt is not
						// skipped.
						i--;
						this.ExtensionRemoved?.Invoke(extension);
					}
				}
			}
			catch
			{
			}
			// Runs even if cleanup threw partway, leaving items already processed removed.
			InvokeCleanComplete();
		}

		public override void Find()
		{
			base.Find();
			// Results are cleared before the worker thread starts, so a new Find discards the
			// previous scan.
			base.Results.Clear();
			base.FinderThread = new Thread(Search)
			{
				CurrentCulture = Thread.CurrentThread.CurrentCulture,
				CurrentUICulture = Thread.CurrentThread.CurrentUICulture
			};
			base.FinderThread.Start();
		}

		public override ExtensionHolder GetHolderProgram()
		{
			return extensionHolder;
		}

		private void Search()
		{
			try
			{
				// Any failure still ends in InvokeSearchComplete, so listeners are always
				// notified.
				SearchInAppData();
			}
			catch
			{
			}
			InvokeSearchComplete();
		}

		private void SearchInAppData()
		{
			string text = string.Empty;
			string text2 = string.Empty;
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string userName = Environment.UserName;
			string[] array = folderPath.Split(Path.DirectorySeparatorChar);
			int num = 0;
			// Splits the current user's roaming AppData path around the user-name segment so other
			// profiles can be substituted. For C:\Users\bob\AppData\Roaming, text becomes
			// "C:\Users\" and text2 becomes "AppData\Roaming\". If no segment contains the name,
			// text holds the whole path and text2 stays empty.
			while (num < array.Length && !array[num].Contains(userName))
			{
				text = text + array[num] + Path.DirectorySeparatorChar;
				num++;
			}
			num++;
			for (; num < array.Length; num++)
			{
				text2 = text2 + array[num] + Path.DirectorySeparatorChar;
			}
			foreach (string allUser in SpecificPaths.AllUsers)
			{
				try
				{
					string path = Path.Combine(text, allUser, text2, "Opera", fullBrowserName, "Extensions");
					string[] directories = Directory.GetDirectories(path);
					foreach (string extensionFolder in directories)
					{
						try
						{
							ProcessExtensionFolder(extensionFolder);
						}
						catch
						{
						}
					}
				}
				catch
				{
				}
			}
		}

		private void ProcessExtensionFolder(string extensionFolder)
		{
			string[] directories = Directory.GetDirectories(extensionFolder);
			foreach (string extensionVersionFolder in directories)
			{
				try
				{
					// The first version folder with a usable manifest wins, and the remaining
					// versions are ignored.
					if (ProcessExtensionVersionFolder(extensionVersionFolder, Path.GetFileName(extensionFolder)))
					{
						break;
					}
				}
				catch
				{
				}
			}
		}

		private bool ProcessExtensionVersionFolder(string extensionVersionFolder, string extensionClsid)
		{
			string path = Path.Combine(extensionVersionFolder, "manifest.json");
			if (!File.Exists(path))
			{
				return false;
			}
			try
			{
				string text = File.ReadAllText(path);
				JObject jObject = JsonConvert.DeserializeObject<JObject>(text);
				string text2 = jObject?.Value<string>("name");
				if (string.IsNullOrEmpty(text2))
				{
					return false;
				}
				if (text2.IndexOf("__MSG_", StringComparison.InvariantCultureIgnoreCase) >= 0)
				{
					string text3 = "en";
					if (jObject["default_locale"] != null)
					{
						text3 = jObject.Value<string>("default_locale");
					}
					string path2 = Path.Combine(extensionVersionFolder, "_locales");
					string text4 = Path.Combine(path2, text3);
					try
					{
						List<string> list = new List<string>(Directory.GetDirectories(path2));
						if (!list.Contains(text4))
						{
							// Falls back to the first locale folder when the default locale has no
							// folder. An empty _locales list throws here, and the catch keeps the
							// raw __MSG_ name.
							text4 = list[0];
						}
						string json = File.ReadAllText(Path.Combine(text4, "messages.json"));
						JObject jObject2 = JsonConvert.DeserializeObject<JObject>(json);
						// Turns "__MSG_appName__" into the messages.json key "appName".
						string text5 = text2.Replace("__MSG_", string.Empty).Replace("\"", string.Empty).TrimEnd('_');
						if (jObject2?[text5] != null)
						{
							JToken value = jObject2.GetValue(text5);
							if (value?["message"] != null)
							{
								text2 = value.Value<string>("message");
							}
						}
					}
					catch
					{
					}
				}
				TExtensionType extension = new TExtensionType
				{
					Name = text2,
					Path = Directory.GetParent(extensionVersionFolder).FullName,
					Size = Helper.GetSize(extensionVersionFolder),
					Clsid = extensionClsid
				};
				JObject jObject3 = jObject.Value<JObject>("icons");
				if (jObject3 != null)
				{
					IEnumerable<JProperty> source = jObject3.Properties();
					List<JProperty> list2 = source.ToList();
					int num = 256;
					if (list2.Count > 0)
					{
						// Picks the largest declared icon size not above 256. Sizes 16, 48 and 512
						// give 48. If every size is above 256, FirstOrDefault yields 0. A
						// non-numeric key throws, and the outer catch then drops this version
						// folder.
						num = new List<int>(from property in list2
							select Convert.ToInt32(property.Name) into size
							orderby size descending
							select size).FirstOrDefault((int size) => size <= 256);
					}
					string text6 = jObject3.Value<string>(num.ToString());
					if (text6 != null)
					{
						extension.IconPath = Path.Combine(extensionVersionFolder, text6);
					}
				}
				base.Results.Add(extension);
				this.ExtensionFound?.Invoke(extension);
				return true;
			}
			catch
			{
				return false;
			}
		}

		private void DeleteFromSettings(Extension extension)
		{
			// The Local State of the extension's own profile lies beside its Extensions folder.
			string path = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(extension.Path)), "Local State");
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(extension.Path);
			try
			{
				string text = File.ReadAllText(path);
				JObject jObject = JsonConvert.DeserializeObject<JObject>(text);
				if (jObject?["readium-1"] != null)
				{
					JObject jObject2 = jObject["readium-1"].Value<JObject>("blacklist");
					// The file is rewritten only when an entry was actually removed.
					if (jObject2?[fileNameWithoutExtension] != null)
					{
						// The property goes as a whole; a property value cannot be removed from it.
						jObject2.Remove(fileNameWithoutExtension);
						File.WriteAllText(path, jObject.ToString());
					}
				}
			}
			catch
			{
			}
		}
	}
}
