/*
 * Holds process-wide activation settings as static properties over plain backing fields, so every
 * caller reads and writes one shared copy, with no checks and no locking.
 */
using System.Windows;

namespace ElbeTor.DalriTor.API
{
	public class ActivationFrameworkSettings
	{
		private static string c8264c3a17eff8f95afdf23cf6a1688fb;

		private static string cd06d814a7efbfae2b09714354b8c1197;

		private static string cee5240e42a8855324d2baec7d9b4cf07;

		private static string cff3d02ff8edb06de0c3436e06715d1e5;

		/// <summary>
		/// Localization is the only setting with a default, "EN"; the other five stay null until a
		/// caller assigns them.
		/// </summary>
		private static string c9ddf23789cdf8e3ce4d4874da6ac48f5 = "EN";

		private static string c3de93c239d65a312e5966c2d8c5976e4;

		public static string CompanyName
		{
			get
			{
				return c8264c3a17eff8f95afdf23cf6a1688fb;
			}
			set
			{
				c8264c3a17eff8f95afdf23cf6a1688fb = value;
			}
		}

		public static string ApplicationName
		{
			get
			{
				return cd06d814a7efbfae2b09714354b8c1197;
			}
			set
			{
				cd06d814a7efbfae2b09714354b8c1197 = value;
			}
		}

		public static string ApplicationBundleId
		{
			get
			{
				return cee5240e42a8855324d2baec7d9b4cf07;
			}
			set
			{
				cee5240e42a8855324d2baec7d9b4cf07 = value;
			}
		}

		public static string ApplicationVersion
		{
			get
			{
				return cff3d02ff8edb06de0c3436e06715d1e5;
			}
			set
			{
				cff3d02ff8edb06de0c3436e06715d1e5 = value;
			}
		}

		public static string Localization
		{
			get
			{
				return c9ddf23789cdf8e3ce4d4874da6ac48f5;
			}
			set
			{
				c9ddf23789cdf8e3ce4d4874da6ac48f5 = value;
			}
		}

		/// <summary>
		/// The key text is stored exactly as given; nothing here parses or validates it.
		/// </summary>
		public static string PublicRSAKey
		{
			get
			{
				return c3de93c239d65a312e5966c2d8c5976e4;
			}
			set
			{
				c3de93c239d65a312e5966c2d8c5976e4 = value;
			}
		}
	}
}
