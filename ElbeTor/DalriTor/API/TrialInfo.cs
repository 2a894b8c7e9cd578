/*
 * Same shape as ActivationInfo: a success flag plus an untyped trial value.
 */
namespace ElbeTor.DalriTor.API
{
	public struct TrialInfo
	{
		public object Value;

		public bool Success;

		public TrialInfo(bool success, object value)
		{
			Success = success;
			Value = value;
		}
	}
}
