// Stand-in for the service's IoC container (CleanMyPCService.Helpers.UnityContainerHelper); the
// service is not in the repository.
using Unity;

namespace CleanMyPCService.Helpers
{
	public static class UnityContainerHelper
	{
		public static IUnityContainer Container { get; } = new UnityContainer();
	}
}
