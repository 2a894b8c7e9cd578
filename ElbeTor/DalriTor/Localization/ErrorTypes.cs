namespace ElbeTor.DalriTor.Localization
{
	public enum ErrorTypes
	{
		/// <summary>
		/// Every value needs an "en" text, or LocalizedErrors.Lookup throws KeyNotFoundException.
		/// </summary>
		ConnectionDoesNotExist,
		ErrorWhileCommunicatingServer,
		ErrorServerFailedToProcessRequest,
		ErrorCannotParseLicense,
		ValidationError,
		AlreadyDeactivated,
		FailedToDeactivate
	}
}
