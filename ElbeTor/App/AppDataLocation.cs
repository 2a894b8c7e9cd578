/*
 * Resolves an application data directory path once, in the static constructor, and exposes it
 * through a property and helpers that open it, open paths beneath it, or check it. Each helper
 * wraps its calls in try/catch, so a failure becomes a fallback DirectoryInfo, a table-driven
 * boolean or an error notice instead of an exception.
 */
using System;
using System.IO;
using System.Windows;

namespace App
{
	internal class AppDataLocation
	{
		private static string directoryPath;

		static AppDataLocation()
		{
			// The path is built from a value cast to Environment.SpecialFolder and two more
			// segments, then kept for every later call.
			directoryPath = InternalHolder131.Invoke(SingletonHolder079.Invoke((Environment.SpecialFolder)ConstantTable.Get(52)), InternalHolder131.Invoke(RegionSwatch.Invoke(), Holder1482.Invoke()));
			if (!InternalHolder153.Invoke(directoryPath))
			{
				try
				{
					InternalHolder145.Invoke(directoryPath);
				}
				catch
				{
					// The failure is reported, not rethrown, so the type still finishes
					// initializing.
					ErrorNotifier.Invoke(StringTable.Get(32));
				}
			}
		}

		public static string DirectoryPath
		{
			get
			{
				return directoryPath;
			}
		}

		public static DirectoryInfo GetDirectory(bool create = true)
		{
			return OpenDirectory(directoryPath, create);
		}

		public static DirectoryInfo GetSubDirectory(string name, bool create = true)
		{
			// The create argument does not reach CombinePath; it only steers OpenDirectory.
			return OpenDirectory(CombinePath(name, ConstantTable.Get(28) != 0), create);
		}

		private static DirectoryInfo OpenDirectory(string path, bool create)
		{
			DirectoryInfo result;
			try
			{
				DirectoryInfo directory = InternalHolder84.Invoke(path);
				if (SharedHolder137.Call(directory))
				{
					result = directory;
				}
				else if (create)
				{
					DirectoryCreator.Call(directory);
					result = directory;
				}
				else
				{
					result = DirectoryHolder.Value;
				}
			}
			catch
			{
				// Any exception gives the same fallback as the missing, no-create case.
				result = DirectoryHolder.Value;
			}
			return result;
		}

		public static bool HasDirectory(bool create = true)
		{
			try
			{
				bool ret;
				if (InternalHolder153.Invoke(directoryPath))
				{
					ret = (ConstantTable.Get(32) != 0);
				}
				else if (create)
				{
					InternalHolder145.Invoke(directoryPath);
					ret = (ConstantTable.Get(36) != 0);
				}
				else
				{
					ret = (ConstantTable.Get(40) != 0);
				}
				return ret;
			}
			catch
			{
			}
			// Reached only when the try block throws.
			return ConstantTable.Get(44) != 0;
		}

		public static string CombinePath(string name, bool create = false)
		{
			string text = InternalHolder131.Invoke(directoryPath, name);
			if (((InternalHolder153.Invoke(text) ? 1 : 0) == ConstantTable.Get(48)) & create)
			{
				InternalHolder145.Invoke(text);
			}
			return text;
		}
	}
}

namespace App
{
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
