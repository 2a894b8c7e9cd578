namespace ElbeTor.DalriTor.API
{
	/// <summary>
	/// Values count up from zero in the order they are declared.
	/// </summary>
	public enum LicenseInformationKeys
	{
		ActivationIdKey,
		UserNameKey,
		UserEmailKey,
		ActivationDateKey,
		ExpirationDateKey,
		ExpirationVersionKey,
		ActivationTagKey,
		BetaOnlyKey,
		ApplicationBundleId,
		SubscriptionKey,
		ExpirationSubscriptionDateKey,
		UpdateSubscriptionDateKey
	}
}
