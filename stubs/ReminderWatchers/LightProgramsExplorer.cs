// Stand-in for the installed-programs scan (Alvario.Modules.Uninstall.Explorer.LightProgramsExplorer
// and ExplorerScanResult), which is not in the repository: a scan finds InstalledPrograms.
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvario.Infrastructure.Uninstall.Interfaces;

namespace Alvario.Modules.Uninstall.Explorer
{
	public class ExplorerScanResult
	{
		public List<IInstalledProgramModel> InstalledProgramModels { get; set; } = new List<IInstalledProgramModel>();

		/// <summary>
		/// The bytes taken by the programs.
		/// </summary>
		public long Size { get; set; }
	}

	public class LightProgramsExplorer
	{
		/// <summary>
		/// What each scan finds; set by the host.
		/// </summary>
		public static ExplorerScanResult InstalledPrograms { get; set; } = new ExplorerScanResult();

		public Task<ExplorerScanResult> GetAllInstalledPrograms()
		{
			return Task.Run(() => InstalledPrograms);
		}
	}
}
