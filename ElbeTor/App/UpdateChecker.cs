using ElbeTor.Assistants;
using ElbeTor.Core;
using ElbeTor.TormeBex.API;
using ElbeTor.TormeBex.API.Args;
using ElbeTor.TormeBex.RSS;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App
{
	internal partial class UpdateChecker
	{
		private bool _isDevelopmentAvailable;
		private bool _isCheckingInBackgroundAvailable;

		private string _feedPath = CoreConfig.GetProductId();

		private string _updateCacheKey = "LastInstalled";

		public event EventHandler<UpdateCheckCompletedEventArgs> UpdateCheckCompleted;

		protected void OnUpdateCheckCompleted(UpdateCheckCompletedEventArgs e)
		{
			// Copies the delegate first, so a handler removed between the null check and the call
			// cannot cause a null reference.
			EventHandler<UpdateCheckCompletedEventArgs> handler = this.UpdateCheckCompleted;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public void CheckForUpdates()
		{
			Console.WriteLine("Checking for updates...");

			this._isDevelopmentAvailable = Settings.GetAllowDevelopment();
			this._isCheckingInBackgroundAvailable = Settings.GetCheckForUpdates();
			string url = CoreConfig.API_UPDATE_CHANNEL + "?" + this._feedPath;
			IList<string> queryParts = new List<string>();
			if (this._isDevelopmentAvailable)
			{
				queryParts.Add("is-development-available");
			}
			if (this._isCheckingInBackgroundAvailable)
			{
				queryParts.Add("is-checking-in-background-available");
			}
			string query = string.Join("&", queryParts);

			// Adds the flags only when at least one is set, which avoids a trailing "&". For
			// example, with both settings on the query becomes
			// "?id&is-development-available&is-checking-in-background-available".
			if (queryParts.Count > 0)
			{
				url = url + ("&" + query);
			}

			HttpDownloader downloader = new HttpDownloader();
			downloader.Completed += this.OnDownloadCompleted;
			downloader.Get(url, true);

			Console.WriteLine("Update check request sent.");
		}

		private void OnDownloadCompleted(object sender, StreamResultEventArgs e)
		{
			UpdateCheckCompletedEventArgs args = null;
			try
			{
				if (!e.Succeeded)
				{
					// Reports a missing network separately from a server or transfer failure.
					if (!HttpDownloader.IsOnline)
					{
						args = new UpdateCheckCompletedEventArgs(UpdateCheckResults.NoConnection, e.Error);
					}
					else
					{
						args = new UpdateCheckCompletedEventArgs(UpdateCheckResults.Unavailable, e.Error);
					}
				}
				else
				{
					Dictionary<UpdateKind, XMLItem> itemByKind = null;
					XMLRss rss = null;
					bool isParsed;
					try
					{
						// Any parse error here reports Unavailable with the exception. This
						// includes a ShortVersionString that the Version constructor rejects in
						// CalculateSuitability.
						rss = XMLRss.Deserialize(e.ResultStream);
						Dictionary<XMLItem, UpdateInfo> infoByItem = this.CalculateSuitability(rss);
						itemByKind = this.SelectItemsByKind(infoByItem);
						isParsed = true;
					}
					catch (Exception ex)
					{
						args = new UpdateCheckCompletedEventArgs(UpdateCheckResults.Unavailable, ex);
						isParsed = false;
					}
					if (isParsed)
					{
						// Keeps only the items that SelectItemsByKind picked for some kind, so
						// feed entries that lost in their channel are dropped before any later
						// filtering.
						rss.Items.RemoveAll(item => !itemByKind.ContainsValue(item));
						if (rss.Items.Count == 0)
						{
							args = new UpdateCheckCompletedEventArgs(UpdateCheckResults.NoUpdates, (Exception)null);
						}
						else
						{
							// When both a final and a beta release remain, CleanUpItems cuts the
							// list to one item, so later code can treat the first item as the only
							// candidate.
							if (rss.Items.Count > 1)
							{
								this.CleanUpItems(rss);
							}
							string rememberedVersion = this.GetRememberedVersionString();
							if (!string.IsNullOrEmpty(rememberedVersion))
							{
								// Drops the release already recorded as installed. The comparison
								// is exact string equality, so "1.2" and "1.2.0" do not match.
								rss.Items.RemoveAll(item => item.ShortVersionString == rememberedVersion);
							}
							if (rss.Items.Count == 0)
							{
								args = new UpdateCheckCompletedEventArgs(UpdateCheckResults.NoUpdates, (Exception)null);
							}
							else
							{
								bool isUnsupported = false;
								XMLItem latestItem = rss.Items.FirstOrDefault<XMLItem>();
								if (latestItem != null)
								{
									// A missing or malformed MinimumSystemVersion makes the
									// Version constructor throw, and that case counts as supported
									// rather than failing the check.
									try
									{
										Version osVersion = Environment.OSVersion.Version;
										Version minimumVersion = new Version(latestItem.MinimumSystemVersion);
										if (osVersion < minimumVersion)
										{
											isUnsupported = true;
										}
										else
										{
											isUnsupported = false;
										}
									}
									catch
									{
										isUnsupported = false;
									}
								}
								if (isUnsupported)
								{
									args = new UpdateCheckCompletedEventArgs(UpdateCheckResults.UnsupportedSystem, (Exception)null);
								}
								else
								{
									args = new UpdateCheckCompletedEventArgs(rss);
								}
							}
						}
					}
				}
				this.OnUpdateCheckCompleted(args);
			}
			catch
			{
				args = new UpdateCheckCompletedEventArgs(UpdateCheckResults.Unavailable, (Exception)null);
				this.OnUpdateCheckCompleted(args);
			}
		}

		private void CleanUpItems(XMLRss rss)
		{
			// Versions are ordered as numbers, so 1.10 comes after 1.9, and a tie goes to the
			// non-beta item because false sorts before true.
			var latestItem = rss.Items.OrderByDescending(item => new Version(item.ShortVersionString)).ThenBy(item => item.IsBeta).First();
			rss.Items.RemoveAll(item => item != latestItem);
		}

		private Dictionary<XMLItem, UpdateInfo> CalculateSuitability(XMLRss rss)
		{
			Dictionary<XMLItem, UpdateInfo> infoByItem = new Dictionary<XMLItem, UpdateInfo>();
			foreach (XMLItem item in rss.Items)
			{
				UpdateInfo info = new UpdateInfo();
				info.Kind = !item.IsBeta ? UpdateKind.Final : UpdateKind.Beta;
				info.Version = new Version(item.ShortVersionString);

				infoByItem.Add(item, info);
			}
			return infoByItem;
		}

		private bool CheckIsOsVersionSatisfies(Version itemVersion)
		{
			Version osVersion = new Version(DirectoryAssistant.GetOsVersion());
			return itemVersion <= osVersion;
		}

		/// <summary>
		/// Records the first item's version so the next check skips that release. Items must not be
		/// empty.
		/// </summary>
		public void SaveCheckResult(XMLRss rss)
		{
			// Opens the key writable and creates it under the current user hive when it is absent.
			RegistryKey register = Registry.CurrentUser.OpenSubKey(CoreConfig.REGISTRY_ACTIVE_USER_PATH + "\\" + this._feedPath, true);
			if (register == null)
			{
				register = Registry.CurrentUser.CreateSubKey(CoreConfig.REGISTRY_ACTIVE_USER_PATH + "\\" + this._feedPath);
			}
			if (register != null)
			{
				register.SetValue(this._updateCacheKey, rss.Items[0].ShortVersionString, RegistryValueKind.String);
				register.Dispose();
			}
		}

		/// <summary>
		/// Returns an empty string when the key or the value is missing or registry access fails.
		/// Callers treat an empty string as nothing remembered.
		/// </summary>
		private string GetRememberedVersionString()
		{
			string rememberedVersionString;
			try
			{
				RegistryKey register = Registry.CurrentUser.OpenSubKey(CoreConfig.REGISTRY_ACTIVE_USER_PATH + "\\" + this._feedPath, true);
				if (register == null)
				{
					rememberedVersionString = string.Empty;
				}
				else
				{
					object value = register.GetValue(this._updateCacheKey);
					register.Dispose();
					if (value == null)
					{
						rememberedVersionString = string.Empty;
					}
					else
					{
						rememberedVersionString = value.ToString();
					}
				}
			}
			catch(Exception)
			{
				Console.WriteLine("Some exception occurred!");
				rememberedVersionString = string.Empty;
			}
			return rememberedVersionString;
		}
	}
}
