using System;
using System.IO;
using System.Xml.Serialization;

namespace CleanMyPC.Common
{
	/// <summary>
	/// Reads and writes a settings object as XML in the folder that all processes of the suite
	/// share. A missing or unreadable file gives the default values.
	/// </summary>
	internal static class SettingsFile
	{
		internal static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CleanMyPC");

		internal static T Load<T>(string path) where T : new()
		{
			try
			{
				if (File.Exists(path))
				{
					using (var stream = File.OpenRead(path))
					{
						return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
					}
				}
			}
			catch
			{
			}

			return new T();
		}

		internal static bool Save<T>(string path, T settings, bool createFolder)
		{
			try
			{
				var folder = Path.GetDirectoryName(path);
				if (createFolder && !string.IsNullOrEmpty(folder))
				{
					Directory.CreateDirectory(folder);
				}

				using (var stream = File.Create(path))
				{
					new XmlSerializer(typeof(T)).Serialize(stream, settings);
				}

				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
