namespace ElbeTor.TormeBex.API
{
	/// <summary>
	/// Values follow declaration order, so UpdateExist is 5 and the last member.
	/// </summary>
	public enum UpdateCheckResults
	{
		ConnectionProblem,
		CheckError,
		ValidationError,
		ParseError,
		UpdateDoesNotExist,
		UpdateExist
	}
}
