/*
 * Carries an activation outcome: a success flag, two error codes and an error message. The message
 * is kept as a null-terminated UTF-8 string in unmanaged memory and converted on each get and set
 * of Error.
 */
using System;
using System.Runtime.InteropServices;
using ElbeTor.DalriTor;
using ElbeTor.DalriTor.API;
using ElbeTor.DalriTor.Localization;

namespace ElbeTor.VelvoDor.InternetHelper
{

  internal struct ActivationResultPrivate
  {

    private ServerErrorTypes _serverErrorType;
    private ErrorTypes _errorCode;
    private bool _success;
    private IntPtr _errorPointer;

    public ServerErrorTypes ServerErrorType
    {
      get { return this._serverErrorType; }
      set { this._serverErrorType = value; }
    }

    public ErrorTypes ErrorCode
    {
      get { return this._errorCode; }
      set { this._errorCode = value; }
    }

    public bool Success
    {
      get { return this._success; }
      set { this._success = value; }
    }


    /// <summary>
    /// Each set allocates a new native buffer; copies of the struct share the pointer and therefore
    /// the same text.
    /// </summary>
    public string Error
    {
      get { return StringFromNativeUtf8(this._errorPointer); }
      set { this._errorPointer = NativeUtf8FromString(value); }
    }

    #region Native code string convert
    private static IntPtr NativeUtf8FromString(string managedString)
    {
      // The extra byte stays zero from array creation and terminates the string; for example "hé"
      // takes 3 bytes plus 1.
      byte[] utf8Bytes = new byte[System.Text.Encoding.UTF8.GetByteCount(managedString) + 1]; /* Adding 1 byte of padding for the null byte */
      System.Text.Encoding.UTF8.GetBytes(managedString, 0, managedString.Length, utf8Bytes, 0);
      IntPtr nativeUtf8 = Marshal.AllocHGlobal(utf8Bytes.Length);
      Marshal.Copy(utf8Bytes, 0, nativeUtf8, utf8Bytes.Length);
      return nativeUtf8;
    }

    private static string StringFromNativeUtf8(IntPtr nativeUtf8)
    {
      // Counts bytes up to the first zero to get the length, so the text ends at the first null
      // byte.
      int len = 0;
      while (Marshal.ReadByte(nativeUtf8, len) != 0) ++len;
      byte[] buffer = new byte[len];
      Marshal.Copy(nativeUtf8, buffer, 0, buffer.Length);
      return System.Text.Encoding.UTF8.GetString(buffer);
    }
    #endregion
  }

}
