namespace ElbeTor.FensaNor.API
{
	public enum FeedbackTypes
	{
		/// <summary>
		/// Numbering starts at 1, so default(FeedbackTypes) is 0 and matches no named member.
		/// </summary>
		CrashReport = 1,
		Exception,
		Feedback,
		BugReport,
		SupportRequest
	}
}
