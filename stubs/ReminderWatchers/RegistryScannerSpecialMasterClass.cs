// Stand-in for the registry-scan engine (RegistryCleaner.RegistryScannerSpecialMasterClass), which
// is not in the repository: a scan finds ErrorsFound errors.
using System;
using System.Threading.Tasks;

namespace RegistryCleaner
{
	public class RegistryScannerSpecialMasterClass
	{
		/// <summary>
		/// The number of errors that each scan reports; set by the host.
		/// </summary>
		public static int ErrorsFound { get; set; }

		public event Action<int> ScaningCompited;

		public void BeginScaningAll()
		{
			var errorsFound = ErrorsFound;
			Task.Run(() => ScaningCompited?.Invoke(errorsFound));
		}

		public void StopScaning()
		{
		}
	}
}
