/*
 * Carries an activation outcome: a server error type, a local error type, a success flag, and an
 * error message kept as a zero-terminated UTF-8 buffer in unmanaged memory. The Error setter
 * encodes the string into a new HGlobal block, and the getter decodes it back, so each read builds
 * a fresh string.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace ElbeTor.DalriTor.API
{
	public struct ActivationResult
	{
		private ServerErrorTypes c121244b9cfb85877ba1b02247ebdce1d;

		private ElbeTor.DalriTor.Localization.ErrorTypes c46059a0751d461d7037d2cc0e78653af;

		private bool cf95f0641c5e2eba3b7804eadb89c5769;

		private nint c4b59aa7cce06e5a9074ca54caa9334ec;

		public ServerErrorTypes ServerErrorType
		{
			get
			{
				return c121244b9cfb85877ba1b02247ebdce1d;
			}
			set
			{
				c121244b9cfb85877ba1b02247ebdce1d = value;
			}
		}

		public ElbeTor.DalriTor.Localization.ErrorTypes ErrorType
		{
			get
			{
				return c46059a0751d461d7037d2cc0e78653af;
			}
			set
			{
				c46059a0751d461d7037d2cc0e78653af = value;
			}
		}

		public bool Success
		{
			get
			{
				return cf95f0641c5e2eba3b7804eadb89c5769;
			}
			set
			{
				cf95f0641c5e2eba3b7804eadb89c5769 = value;
			}
		}

		public string Error
		{
			get
			{
				return c9254254f881eb20448ae109120342962(c4b59aa7cce06e5a9074ca54caa9334ec);
			}
			set
			{
				// Each assignment allocates a new block and stores its address, so copies of this
				// struct made afterwards share that same address.
				c4b59aa7cce06e5a9074ca54caa9334ec = ccafd8f9266e124ad5995f4f464260c8f(value);
			}
		}

		/// <summary>
		/// Writes UTF-8 bytes plus one zero byte as a terminator, as the producer
		/// (ActivationResultPrivate) does. A null string throws in GetByteCount.
		/// </summary>
		private static nint ccafd8f9266e124ad5995f4f464260c8f(string c7bac9b8256613b674ecb71e54778a133)
		{
			// The extra byte stays zero from array initialisation and becomes the terminator that
			// the reader scans for; for example, "Hé" encodes to 3 bytes, giving a 4-byte buffer.
			byte[] bytes = new byte[System.Text.Encoding.UTF8.GetByteCount(c7bac9b8256613b674ecb71e54778a133) + 1];
			// The count passed here is in characters, not bytes, which matches what this Encoding
			// overload expects.
			System.Text.Encoding.UTF8.GetBytes(c7bac9b8256613b674ecb71e54778a133, 0, c7bac9b8256613b674ecb71e54778a133.Length, bytes, 0);
			nint pointer = Marshal.AllocHGlobal(bytes.Length);
			Marshal.Copy(bytes, 0, pointer, bytes.Length);
			return pointer;
		}

		/// <summary>
		/// Reads UTF-8 bytes up to the zero terminator. For "OK", length stops at 2.
		/// </summary>
		private static string c9254254f881eb20448ae109120342962(nint cb0006f14c24de961c3a15a64287cf98f)
		{
			int length = 0;
			while (Marshal.ReadByte(cb0006f14c24de961c3a15a64287cf98f, length) != 0)
			{
				length += 1;
			}
			byte[] bytes = new byte[length];
			Marshal.Copy(cb0006f14c24de961c3a15a64287cf98f, bytes, 0, bytes.Length);
			return System.Text.Encoding.UTF8.GetString(bytes);
		}
	}
}
