// Stand-in for the service's trash-monitor endpoint (WCFServices.TrashMonitor.TrashMonitorNTService),
// which owns the automatic-cleanup window; the service is not in the repository.
using System;

namespace CleanMyPCService.WCFServices.TrashMonitor
{
	public class TrashMonitorNTService
	{
		static TrashMonitorNTService instance;
		bool automaticCleanupWindowIsOpen;

		/// <summary>
		/// Raised with the new instance, then the old one.
		/// </summary>
		public static event Action<TrashMonitorNTService, TrashMonitorNTService> InstanceChanged;

		public event Action<bool> AutomaticCleanupWindowIsOpenChanged;

		public static TrashMonitorNTService Instance
		{
			get { return instance; }
			set
			{
				var oldInstance = instance;
				instance = value;
				InstanceChanged?.Invoke(value, oldInstance);
			}
		}

		public bool AutomaticCleanupWindowIsOpen
		{
			get { return automaticCleanupWindowIsOpen; }
			set
			{
				automaticCleanupWindowIsOpen = value;
				AutomaticCleanupWindowIsOpenChanged?.Invoke(value);
			}
		}
	}
}
