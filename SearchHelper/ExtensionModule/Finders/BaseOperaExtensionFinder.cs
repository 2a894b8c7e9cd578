/*
 * Finds Opera extensions in every user profile under the roaming AppData tree and deletes the ones
 * chosen for removal. Find clears the shared Results list and runs Search on a new thread that
 * copies the caller's cultures. Search adds one TExtensionType per extension folder and raises
 * ExtensionFound for each. Clean later walks the same Results list, removes qualifying extensions,
 * drops them from the profile's Local State and raises ExtensionRemoved. Both passes swallow
 * exceptions and still signal completion.
 */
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
	/// <summary>
	/// The new() constraint lets ProcessExtensionVersionFolder build the subclass-chosen extension
	/// type directly.
	/// </summary>
	public class BaseOperaExtensionFinder<TExtensionType> : ExtensionFinder where TExtensionType : BaseOperaExtension, new()
	{
		private readonly ExtensionHolder extensionHolder;

		/// <summary>
		/// Folder name under Opera in each user's AppData, giving
		/// Opera\&lt;fullBrowserName&gt;\Extensions.
		/// </summary>
		private readonly string fullBrowserName;

		public override event Action<Extension> ExtensionFound;

		public override event Action<Extension> ExtensionRemoved;

		protected BaseOperaExtensionFinder(string fullBrowserName, string extensionHolderName, BrowserName extensionFinderBrowserName)
		{
			this.fullBrowserName = fullBrowserName;
			// The install location comes from the all-users uninstall list, not from the per-user
			// folders that are searched.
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
				// An index loop is used because entries are removed in place.
				for (int i = 0; i < base.Results.Count; i++)
				{
					Extension extension = base.Results[i];
					if (extension.Entry == null)
					{
						continue;
					}
					// Remove runs only for extensions that must be deleted, and settings and
					// Results change only when Remove succeeds.
					if (MustExtensionBeDeleted(extension) && extension.Remove())
					{
						DeleteFromSettings(extension);
						base.Results.RemoveAt(i);
						// After RemoveAt the next entry shifts into slot i, so stepping back keeps
						// it from being skipped.
						i--;
						this.ExtensionRemoved?.Invoke(extension);
					}
				}
			}
			catch
			{
			}
			// This runs even after an exception, which leaves the remaining entries unprocessed in
			// Results.
			InvokeCleanComplete();
		}

		public override void Find()
		{
			base.Find();
			// Cleared before the thread starts, so a new search never mixes with earlier results.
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
				SearchInAppData();
			}
			catch
			{
			}
			InvokeSearchComplete();
		}

		private void SearchInAppData()
		{
			string pathBeforeUser = string.Empty;
			string pathAfterUser = string.Empty;
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string userName = Environment.UserName;
			string[] pathParts = folderPath.Split(Path.DirectorySeparatorChar);
			int i = 0;
			// Splits the current user's roaming AppData path around the user-name segment so other
			// profiles can be substituted. For C:\Users\bob\AppData\Roaming, pathBeforeUser becomes
			// "C:\Users\" and pathAfterUser becomes "AppData\Roaming\". If no segment contains the name,
			// pathBeforeUser holds the whole path and pathAfterUser stays empty.
			while (i < pathParts.Length && !pathParts[i].Contains(userName))
			{
				pathBeforeUser = pathBeforeUser + pathParts[i] + Path.DirectorySeparatorChar;
				i++;
			}
			// Skips the segment holding the user name itself.
			i++;
			for (; i < pathParts.Length; i++)
			{
				pathAfterUser = pathAfterUser + pathParts[i] + Path.DirectorySeparatorChar;
			}
			foreach (string user in SpecificPaths.AllUsers)
			{
				try
				{
					// Example: C:\Users\ + alice + AppData\Roaming\ +
					// Opera\<fullBrowserName>\Extensions; a missing folder throws and only that
					// user is skipped.
					string path = Path.Combine(pathBeforeUser, user, pathAfterUser, "Opera", fullBrowserName, "Extensions");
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
			// Each child is a version folder, and the loop stops at the first one that yields an
			// extension, giving one result per extension id.
			foreach (string extensionVersionFolder in directories)
			{
				try
				{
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
			string manifestPath = Path.Combine(extensionVersionFolder, "manifest.json");
			if (!File.Exists(manifestPath))
			{
				return false;
			}
			try
			{
				JObject manifest = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(manifestPath));
				string name = manifest?.Value<string>("name");
				if (string.IsNullOrEmpty(name))
				{
					return false;
				}
				// Placeholder names are resolved from the extension's _locales messages.
				if (name.IndexOf("__MSG_", StringComparison.InvariantCultureIgnoreCase) >= 0)
				{
					string locale = "en";
					if (manifest["default_locale"] != null)
					{
						locale = manifest.Value<string>("default_locale");
					}
					string localesFolder = Path.Combine(extensionVersionFolder, "_locales");
					string localeFolder = Path.Combine(localesFolder, locale);
					try
					{
						List<string> localeFolders = new List<string>(Directory.GetDirectories(localesFolder));
						if (!localeFolders.Contains(localeFolder))
						{
							// Falls back to the first locale folder; with no folders this throws
							// and the raw placeholder name is kept.
							localeFolder = localeFolders[0];
						}
						JObject messages = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(Path.Combine(localeFolder, "messages.json")));
						// Example: "__MSG_appName__" loses its prefix to give "appName__", and
						// TrimEnd turns that into "appName".
						string messageKey = name.Replace("__MSG_", string.Empty).Replace("\"", string.Empty).TrimEnd('_');
						if (messages?[messageKey] != null)
						{
							JToken value = messages.GetValue(messageKey);
							if (value?["message"] != null)
							{
								name = value.Value<string>("message");
							}
						}
					}
					catch
					{
					}
				}
				TExtensionType extension = new TExtensionType
				{
					Name = name,
					Path = Directory.GetParent(extensionVersionFolder).FullName,
					Size = Helper.GetSize(extensionVersionFolder),
					Clsid = extensionClsid
				};
				JObject icons = manifest.Value<JObject>("icons");
				if (icons != null)
				{
					List<JProperty> iconProperties = icons.Properties().ToList();
					int iconSize = 256;
					if (iconProperties.Count > 0)
					{
						// Picks the largest declared size not over 256. Keys 16, 48 and 512 give
						// 48. If every size is over 256 the result is 0 and no icon is set. A
						// non-numeric key makes the outer catch return false.
						iconSize = new List<int>(from property in iconProperties
							select Convert.ToInt32(property.Name) into size
							orderby size descending
							select size).FirstOrDefault((int size) => size <= 256);
					}
					string iconFile = icons.Value<string>(iconSize.ToString());
					if (iconFile != null)
					{
						extension.IconPath = Path.Combine(extensionVersionFolder, iconFile);
					}
				}
				// Results is filled from the worker thread.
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
			// Because Path ends in the id folder, this yields the extension id used as the
			// blacklist key.
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(extension.Path);
			try
			{
				JObject localState = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(path));
				if (localState?["readium-1"] != null)
				{
					JObject blacklist = localState["readium-1"].Value<JObject>("blacklist");
					if (blacklist?[fileNameWithoutExtension] != null)
					{
						// The property goes as a whole; a property value cannot be removed from it.
						blacklist.Remove(fileNameWithoutExtension);
						// The file is rewritten only when the id was present under readium-1's
						// blacklist.
						File.WriteAllText(path, localState.ToString());
					}
				}
			}
			catch
			{
			}
		}
	}
}
