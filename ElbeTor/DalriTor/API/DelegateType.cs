/*
 * Names fifteen distinct integer codes, one for each activation, trial, subscription and store
 * operation. They are const fields, which the compiler copies into any code that uses them, so
 * changing a value means rebuilding those callers.
 */
namespace ElbeTor.DalriTor.API
{
	public class DelegateType
	{
		public const int IsActivated = 14027587;

		public const int LicenseInformation = 2798078;

		public const int Activate = 965432;

		public const int Validate = 10515707;

		public const int Deactivate = 15346283;

		public const int StartTrial = 2349407;

		public const int GetTrial = 10496848;

		public const int GetRawTrialValue = 7071411;

		public const int GetTrialTimeRemained = 6715107;

		public const int HasSubscription = 14037317;

		public const int GetStoreLink = 10420860;

		public const int AddToStoreValue = 1246814;

		public const int GetStoreValue = 3477182;

		public const int RemoveStoreValue = 247022;

		public const int AddToStoreOrIncrementValue = 7790994;
	}
}
