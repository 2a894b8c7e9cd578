namespace ElbeTor.VelvoDor.Cryptography
{
	public enum MD5InitializerConstant : uint
	{
		/// <summary>
		/// The four words are the standard MD5 starting state A, B, C and D. Changing any of them
		/// yields digests that match no other MD5 implementation.
		/// </summary>
		InitialValueA = 1732584193u,
		InitialValueB = 4023233417u,
		InitialValueC = 2562383102u,
		InitialValueD = 271733878u
	}
}
