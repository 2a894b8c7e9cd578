namespace CleanMyPCService.ReminderWatchers
{
	/// <summary>
	/// A reminder watcher of the service; the controller starts and stops it.
	/// </summary>
	public interface IWatcher
	{
		void Start();

		void Stop();
	}
}
