/*
 * Finds the installed Google Chrome extensions for the current Windows user and removes the ones
 * the base class selects. Find clears the shared Results list and starts a background thread. That
 * thread expands a wildcard path to each profile's Preferences file and skips profiles whose sync
 * settings report syncing. For each remaining profile it reads the Extensions folder and turns
 * each extension's manifest into a ChromeExtension labelled with the profile's account or folder
 * name. Each extension is added to Results and announced through ExtensionFound, and completion is
 * reported once the scan ends, even after a failure. Clean later walks the same Results list and
 * removes entries through their own Remove method.
 */
using Common.Helpers.UninstallList;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using SearchHelper.ExtensionModule.Extensions;
using SearchHelper.PrivacyFinder;
using SearchHelper.PrivacyFinder.PrivacyPath;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace SearchHelper.ExtensionModule.Finders
{
    /// <summary>
    /// Results, FinderThread and the Invoke helpers come from ExtensionFinder. Clean acts only on
    /// what Results holds, which this class fills through Find or a direct ProcessExtFolder call.
    /// </summary>
    public class ChromeExtensionFinder : ExtensionFinder
    {
        /// <summary>
        /// Built once in the constructor, and GetHolderProgram hands out this same instance every
        /// time.
        /// </summary>
        private readonly ExtensionHolder _extensionHolder;

        public ChromeExtensionFinder()
        {
            // Only the install location comes from the uninstall-list lookup; the display name and
            // process name are fixed.
            BrowserInfo browserInfo = SystemUninstallListHelper.GetBrowserInfo(BrowserName.Chrome, UninstallListScopeType.SearchHelper);

            _extensionHolder = new ExtensionHolder
            {
                Name = "Google Chrome",
                ProcessName = "chrome.exe",
                InstallLocation = browserInfo.InstallLocation
            };
        }

        public override ExtensionHolder GetHolderProgram()
        {
            return _extensionHolder;
        }
        public override void Find()
        {
            base.Find();

            // Cleared before the thread starts so a repeated Find does not mix old entries with
            // new ones; from here on the list is filled from the worker thread.
            Results.Clear();

            FinderThread = new Thread(Search);
            // The worker copies the caller's culture and UI culture so culture-dependent work
            // during the search matches the calling thread.
            FinderThread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            FinderThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            FinderThread.Start();
        }

        private void Search()
        {
            try
            {
                SearchInAppDataCurrentUser();


				bool isShow = false;

				// User names are shown only when results come from more than one account. For
				// example, one profile labelled by its account and another by the folder name
				// Default give two groups, so every entry is marked; a single profile leaves the
				// flag false.
				var accountResults = Results.GroupBy(s=>s.UserName);
				if(accountResults.Count() > 1)
				{
					isShow = true;
				}

				// Kept in its own method: where the WPF assemblies are missing (as under Mono) the call
				// fails and the catch below takes it, so the search still completes.
				ShowUserNames(isShow);

			}
            catch
            {
            }

            // Placed outside the try, so listeners hear of completion even when the scan threw
            // part way through.
            InvokeSearchComplete();
        }

        /// <summary>
        /// Runs on the finder thread, so each property change is queued to the WPF dispatcher at
        /// Send priority; when there is no current Application, nothing is changed.
        /// </summary>
        private void ShowUserNames(bool isShow)
        {
				foreach (var extension in Results)
				{
					if (Application.Current != null)
					{
						Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
						{
							try
							{
								// A failure inside the queued action is swallowed on the
								// dispatcher thread and never reaches Search.
								extension.IsShowUserName = isShow;
							}
							catch
							{
							}
						}));
					}
				}
        }

        private void SearchInAppDataCurrentUser()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // Each profile folder's Preferences file names its account and tells whether it syncs.
            var preferencesPattern = Path.Combine(appDataPath, "Google\\Chrome\\User Data\\*\\Preferences");
            // ParsePathPattern maps FileRecursive to FileDirect results. The sequence is lazy, so
            // the wildcard is expanded only as this loop pulls paths.
            var preferencesPaths = ParsePathPattern(new InfoPath(InfoPathType.FileRecursive, preferencesPattern, null));

            foreach (var preferencesPath in preferencesPaths)
            {
                FileInfo fileInfo = new FileInfo(preferencesPath.Pattern);
                // Needed because expanded paths can be yielded without their existence being
                // checked.
                if (fileInfo.Exists)
                {
                    string chromeUserName = string.Empty;

                    // Profiles reported as syncing are skipped entirely. Only the others have
                    // their Extensions folder read, and chromeUserName becomes the label for every
                    // extension found there.
                    if (!IsSyncExtensions(preferencesPath, out chromeUserName))
                    {
                        try
                        {
                            if (fileInfo.DirectoryName != null)
                            {
                                DirectoryInfo parentDir = new DirectoryInfo(Path.Combine(fileInfo.DirectoryName, "Extensions"));

                                if (parentDir.Exists)
                                {
                                    var dirs = Directory.GetDirectories(parentDir.FullName);

                                    foreach (var dir in dirs)
                                    {
                                        // Each extension folder is tried on its own so that one
                                        // bad folder does not stop the rest of the profile.
                                        try
                                        {
                                            ProcessExtFolder(dir, chromeUserName);
                                        }
                                        catch (Exception)
                                        {
                                        }

                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the profile should be skipped: the file is unreadable or missing, or
        /// its sync settings report syncing. Returns false when the profile's extensions should be
        /// scanned. The out parameter name receives the best label found for the profile.
        /// </summary>
        private bool IsSyncExtensions(InfoPath infoPath, out string name)
        {
            name = string.Empty;
            
            // Reads the whole file up front as ASCII. A file that cannot be read is passed over
            // like a missing one, so the other profiles are still scanned.
            string preferences;
            try
            {
                preferences = File.ReadAllText(infoPath.Pattern, Encoding.ASCII).Trim();
            }
            catch (Exception)
            {
                // name stays empty here, which does not matter because the profile is skipped.
                return true;
            }
            
            FileInfo fileInfo = new FileInfo(infoPath.Pattern);
            
            if (fileInfo.Exists == false)
            {
                return true;
            }

            try
            {
                // The file is opened a second time to deserialize the account data; the ASCII text
                // read above is used only for the sync checks further down.
                using (StreamReader streamReader = File.OpenText(infoPath.Pattern))
                using (JsonTextReader jsonTextReader = new JsonTextReader(streamReader))
                {
                    JsonSerializer jsonSerializer = new JsonSerializer();

                    try
                    {
                        ChromePreferences data = jsonSerializer.Deserialize<ChromePreferences>(jsonTextReader);
                        
                        if (data != null)
                        {
                            if (data.AccountInfos != null)
                            {
                                // Only the first account entry is used. Its FullName wins when it
                                // has visible text, and AccountId is taken only when FullName is
                                // null, so a FullName made of spaces leaves name empty and falls
                                // through to the Local State lookup.
                                ChromeAccountInfoPreferences info = data.AccountInfos.FirstOrDefault();
                                if (info != null)
                                {
                                    if (info.FullName != null)
                                    {
                                        if (!string.IsNullOrWhiteSpace(info.FullName))
                                        {
                                            name = info.FullName;
                                        }
                                    }
                                }

                                if (info != null)
                                {
                                    if (info.FullName == null && info.AccountId != null)
                                    {
                                        if (!string.IsNullOrWhiteSpace(info.AccountId))
                                        {
                                            name = info.AccountId;
                                        }
                                    }
                                }
                            }

                            // With no account name, the profile folder name (such as Default) is
                            // looked up in the profile cache of Local State. As a last step, the
                            // folder name itself becomes the label.
                            if (name == string.Empty)
                            {
                                string chromeProfileFolderName = string.Empty;

                                if (fileInfo.Directory != null)
                                {
                                    chromeProfileFolderName = fileInfo.Directory.Name;
                                }

                                if (!string.IsNullOrWhiteSpace(chromeProfileFolderName))
                                {
                                    string localStatePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google\\Chrome\\User Data\\Local State");

                                    FileInfo localStateFileInfo = new FileInfo(localStatePath);

                                    if (localStateFileInfo.Exists)
                                    {
                                        try
                                        {
                                            using (StreamReader streamReaderLS = File.OpenText(localStateFileInfo.FullName))
                                            using (JsonTextReader jsonTextReaderLS = new JsonTextReader(streamReaderLS))
                                            {
                                                var chromeLocalState = jsonSerializer.Deserialize<ChromeLocalState>(jsonTextReaderLS);
                                                ChromeLocalStateProfile chromeLocalStateProfile = null;

                                                // A missing entry leaves the profile null and name
                                                // unchanged. A null profile cache throws and is
                                                // caught below, which keeps the folder-name
                                                // fallback.
                                                chromeLocalState.InfoCaches.Profiles.TryGetValue(chromeProfileFolderName, out chromeLocalStateProfile);

                                                if (chromeLocalStateProfile != null)
                                                {
                                                    name = chromeLocalStateProfile.Name;
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }

                                if (name == string.Empty)
                                {
                                    if (fileInfo.Directory != null)
                                    {
                                        name = fileInfo.Directory.Name;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //не стоит обрабатывать, если данные не удалось получить это не критично, позволит двигаться дальше
                    }
                }
            }
            catch (Exception)
            {
                //не стоит обрабатывать, если данные не удалось получить это не критично, позволит двигаться дальше
            }
            
            try
            {
                // Sync flags are checked in a fixed order (autofill, then extensions, then apps),
                // and the first boolean found decides. For example, sync = { autofill: false,
                // extensions: true } returns false at autofill, so the profile's extensions are
                // still scanned.
                JToken jToken = JToken.Parse(preferences);

                if (jToken?["sync"] != null)
                {
                    if (jToken["sync"]["autofill"] != null)
                    {
                        // A boolean JValue prints as True or False, which is what these string
                        // comparisons match.
                        if (jToken["sync"]["autofill"].ToString() == "True")
                        {
                            return true;
                        }

                        if (jToken["sync"]["autofill"].ToString() == "False")
                        {
                            return false;
                        }
                    }

                    if (jToken["sync"]["extensions"] != null)
                    {
                        if (jToken["sync"]["extensions"].ToString() == "True")
                        {
                            return true;
                        }

                        if (jToken["sync"]["extensions"].ToString() == "False")
                        {
                            return false;
                        }
                    }

                    if (jToken["sync"]["apps"] != null)
                    {
                        if (jToken["sync"]["apps"].ToString() == "True")
                        {
                            return true;
                        }

                        if (jToken["sync"]["apps"].ToString() == "False")
                        {
                            return false;
                        }
                    }

                    // An extensions entry under sync that is not a boolean still counts as
                    // syncing.
                    if (jToken["sync"]["extensions"] != null)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            // A missing sync section, malformed JSON or a sync value that is not an object all end
            // here, so the profile is scanned.
            return false;
        }

        /// <summary>
        /// Maps the requested type to the type of the yielded paths: a Directory pattern yields
        /// FileRecursive entries and a file pattern yields FileDirect ones. The throw happens at
        /// call time, because this method is not itself an iterator.
        /// </summary>
        private static IEnumerable<InfoPath> ParsePathPattern(InfoPath pathPattern)
        {
            switch (pathPattern.Type)
            {
                case InfoPathType.Directory:
                    return ParseFilePathPattern(pathPattern.Pattern, InfoPathType.FileRecursive);
                case InfoPathType.FileDirect:
                case InfoPathType.FileRecursive:
                    return ParseFilePathPattern(pathPattern.Pattern, InfoPathType.FileDirect);
            }

            throw new ArgumentOutOfRangeException(nameof(pathPattern));
        }

        private static IEnumerable<InfoPath> ParseFilePathPattern(string pathPattern, InfoPathType infoPathType)
        {
            // Environment variables are expanded first; the extra Replace covers a %LOCALAPPDATA%
            // token that expansion left in place.
            string path = Environment.ExpandEnvironmentVariables(pathPattern)
                .Replace(@"%LOCALAPPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));

            List<string> parameters = new List<string>() { path };

            List<string> newList = new List<string>();

            bool isRecursive;

            // Each round expands the first asterisk of every pending path, and paths without an
            // asterisk are yielded if they exist. Rounds repeat while any path had an asterisk,
            // and each new round works on the candidates collected in newList.
            do
            {
                isRecursive = false;

                newList = new List<string>();

                foreach (var parameter in parameters)
                {
                    int indexOfAsterisk = parameter.IndexOf('*');

                    if (indexOfAsterisk == -1)
                    {
                        if (File.Exists(parameter) || Directory.Exists(parameter))
                        {
                            yield return new InfoPath(infoPathType, parameter, null);
                        }

                        continue;
                    }

                    isRecursive = true;

                    // A pattern with no backslash before its asterisk is searched relative to the
                    // current directory.
                    string directoryPath = @".\";

                    int indexOfBackSlash = parameter.LastIndexOf('\\', indexOfAsterisk);

                    if (indexOfBackSlash != -1)
                    {
                        directoryPath = parameter.Substring(0, indexOfBackSlash + 1);
                    }

                    var remainingPattern = "";

                    int indexOfNextBackSlash = parameter.IndexOf('\\', indexOfAsterisk);

                    if (indexOfNextBackSlash != -1)
                    {
                        remainingPattern = parameter.Substring(indexOfNextBackSlash + 1);
                    }

                    // For ...\User Data\*\Preferences, directoryPath is ...\User Data\, pattern is
                    // *, and remainingPattern is Preferences. Each profile folder such as Default
                    // then becomes ...\User Data\Default\Preferences.
                    string pattern = indexOfNextBackSlash != -1
                        ? parameter.Substring(indexOfBackSlash + 1, indexOfNextBackSlash - indexOfBackSlash - 1)
                        : parameter.Substring(indexOfBackSlash + 1);
                    if (Directory.Exists(directoryPath))
                    {
                        string[] directories;
                        string[] files;
                        try
                        {
                            directories = Directory.GetDirectories(directoryPath, pattern);
                            files = Directory.GetFiles(directoryPath, pattern);
                        }
                        catch
                        {
                            // An unreadable directory drops only this candidate.
                            continue;
                        }

                        foreach (var directory in directories)
                        {
                            var extPath = Path.Combine(directory, remainingPattern);
                            // The check is case-sensitive, so a path spelled User Data does not
                            // contain user data. Such a candidate is yielded at once, unverified
                            // and with any later asterisks unexpanded. Only an all-lowercase path
                            // is carried to the next round, where its existence is checked.
                            if (!extPath.Contains("user data"))
                            {
                                yield return new InfoPath(infoPathType, extPath, null);
                                continue;
                            }

                            newList.Add(extPath);
                        }

                        // Matching files count only when the asterisk was in the last segment;
                        // otherwise they are ignored.
                        if (remainingPattern == "")
                        {
                            foreach (var file in files)
                            {
                                yield return new InfoPath(infoPathType, file, null);
                            }
                        }
                    }
                }

                // In the Preferences trace, newList stays empty, so the following round finds no
                // asterisk and the loop ends.
                parameters = newList;
            } while (isRecursive);
        }

        public void ProcessExtFolder(string extFolder, string chromeUserName = "")
        {
            // The extension folder holds one subfolder per installed version. Only the first one
            // the file system lists is read, and a folder with no versions adds nothing.
            string[] versionDirs = Directory.GetDirectories(extFolder);

            if (versionDirs.Length == 0)
            {
                return;
            }
            // clsid is the extension folder's own name.
            string clsid = Path.GetFileName(extFolder);

            ProcessExtVersionFolder(versionDirs[0], clsid, chromeUserName);
        }

        private void ProcessExtVersionFolder(string extVersionFolder, string clsid, string chromeUserName)
        {
            string manifestPath = Path.Combine(extVersionFolder, "manifest.json");

            if (File.Exists(manifestPath))
            {
                // Any failure reading or parsing the manifest skips this extension without
                // producing a result.
                try
                {
                    using (StreamReader sr = File.OpenText(manifestPath))

                    using (JsonTextReader jsonTextReader = new JsonTextReader(sr))
                    {
                        // Camel-case names map the manifest's lower-case JSON keys onto the
                        // properties of ManifestJson.
                        var jsonSerializer = new JsonSerializer()
                        {
                            ContractResolver = new CamelCasePropertyNamesContractResolver()
                        };

                        ManifestJson manifest = jsonSerializer.Deserialize<ManifestJson>(jsonTextReader);

                        if (!string.IsNullOrWhiteSpace(manifest?.Name))
                        {
                            string name = manifest.Name;

                            // A name such as __MSG_appName__ is a placeholder for a localized
                            // string. It is looked up in the manifest's default locale, or en when
                            // none is named, and kept as it is if the lookup fails.
                            if (name.ToLower().StartsWith("__msg_"))
                            {
                                string culture = "en";

                                if (!string.IsNullOrWhiteSpace(manifest?.DefaultLocale))
                                {
                                    culture = manifest.DefaultLocale;
                                }

                                try
                                {
                                    name = GetDefaultLocaleName(name, culture, extVersionFolder);
                                }
                                catch(Exception)
                                { 
                                }
                            }

                            var result = new ChromeExtension()
                            {
                                Name = name,
                                Path = Directory.GetParent(extVersionFolder).FullName,
                                Size = Helper.GetSize(extVersionFolder),
                                CLSID = clsid
                            };


                            if (manifest?.Icons != null)
                            {
                                if (manifest.Icons.Count > 0)
                                {
                                    // The icon with the largest Resolution is chosen, and its path
                                    // is relative to the version folder.
                                    var iconJson = manifest?.Icons.OrderByDescending(item=>item.Resolution).FirstOrDefault();
                                    if (iconJson != null)
                                    {
                                        result.IconPath = Path.Combine(extVersionFolder, iconJson.Path);
                                    }

                                }
                            }

                            result.UserName = chromeUserName;

                            // Added on the finder thread, before ExtensionFound is raised for it.
                            Results.Add(result);

                            ExtensionFound?.Invoke(result);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reads messages.json from _locales under the given locale and returns the message for the
        /// placeholder key, or the name unchanged when no key matches. When the locale folder is
        /// absent, the first locale folder listed is used; when there are no locale folders at all,
        /// indexing throws and the caller keeps the placeholder.
        /// </summary>
        private string GetDefaultLocaleName(string name, string locale, string dirPath)
        {
            string localesPath = Path.Combine(dirPath, "_locales");

            string localePath = Path.Combine(localesPath, locale);

            var localesDirs = new List<string>(Directory.GetDirectories(localesPath));

            if (!localesDirs.Contains(localePath))
            {
                localePath = localesDirs[0];
            }

            using (StreamReader sr = File.OpenText(Path.Combine(localePath, "messages.json")))

            using (JsonTextReader jsonTextReader = new JsonTextReader(sr))
            {
                var jsonSerializer = new JsonSerializer()
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                };

                dynamic jsonResult = jsonSerializer.Deserialize<dynamic>(jsonTextReader);

                // __MSG_appName__ gives the key appName. When that key is absent, the lower-case
                // form appname is tried next.
                string key = name.Replace("__MSG_", "").TrimEnd('_');

                if (jsonResult != null)
                {
                    if (jsonResult[key] != null)
                    {
                        name = jsonResult[key]["message"];
                    }
                    else
                    {
                        key = name.Replace("__MSG_", "").TrimEnd('_').ToLower();

                        if (jsonResult[key] != null)
                        {
                            name = jsonResult[key]["message"];
                        }
                    }
                }
            }

            return name;
        }

        public override void Clean()
        {
            base.Clean();

            try
            {
                // The walk is index-based because entries are removed during the loop. After a
                // removal at i, the index is stepped back: with A, B, C and A removed, the next
                // pass reads B at index 0.
                for (int i = 0; i < Results.Count; i++)
                {
                    Extension extension = Results[i];

                    // Entries without an Entry are never removed.
                    if (extension.Entry == null) continue;

                    if (MustExtensionBeDeleted(extension))
                    {
                        // An entry stays in Results when Remove reports failure, and
                        // ExtensionRemoved fires only after a successful removal.
                        if (extension.Remove())
                        {
                            Results.RemoveAt(i);
                            i--;
                            ExtensionRemoved?.Invoke(extension);
                        }
                    }
                }
            }
            catch
            {
            }

            // Any exception ends the walk early, yet completion is still reported.
            InvokeCleanComplete();
        }

        /// <summary>
        /// Raised on the finder thread from ProcessExtVersionFolder, once for each added extension.
        /// </summary>
        public override event Action<Extension> ExtensionFound;
        public override event Action<Extension> ExtensionRemoved;
    }
}
