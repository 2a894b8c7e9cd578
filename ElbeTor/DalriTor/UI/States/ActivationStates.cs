namespace ElbeTor.DalriTor.UI.States
{
	/// <summary>
	/// Values follow declaration order from 0. Inserting a member shifts every later value.
	/// </summary>
	public enum ActivationStates
	{
		WelcomeScreen,
		TrialScreen,
		TrialProgressScreen,
		ActivationScreen,
		ActivationInProgress,
		SuccessScreen,
		ErrorScreen
	}
}
