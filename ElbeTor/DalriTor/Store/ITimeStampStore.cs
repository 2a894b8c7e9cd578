using System;

namespace ElbeTor.DalriTor.Store
{
	public interface ITimeStampStore
	{
		Tuple<long, long> LoadData();

		void ExpireTrial();

		void SaveData(long timeStamp, long period, bool rewrite = false);

		long GetTrialTimeRemained();

		DateTime UtcNow();
	}
}
