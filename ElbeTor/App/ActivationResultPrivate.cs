/*
 * Holds the result of an activation: a server error value, a local error value, a validity flag
 * and a message. The message is kept outside the managed heap as a zero-terminated UTF-8 byte
 * buffer. Setting Message encodes the string into such a buffer, and reading it decodes the buffer
 * back.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace App
{
    internal struct ActivationResultPrivate
    {
        private ElbeTor.DalriTor.API.ServerErrorTypes serverError;
        private ElbeTor.DalriTor.Localization.ErrorTypes localError;
        private bool isValid;
        /// <summary>
        /// Points to memory from Marshal.AllocHGlobal holding UTF-8 bytes that end in a zero byte,
        /// and is IntPtr.Zero until Message is first set.
        /// </summary>
        private IntPtr message;

        public ElbeTor.DalriTor.API.ServerErrorTypes ServerError
        {
            get { return serverError; }
            set { serverError = value; }
        }

        public ElbeTor.DalriTor.Localization.ErrorTypes LocalError
        {
            get { return localError; }
            set { localError = value; }
        }

        public bool IsValid
        {
            get { return isValid; }
            set { isValid = value; }
        }

        public string Message
        {
            get { return PointerToString(message); }
            // Each set allocates a new block, and the field then points to that new block.
            set { message = StringToPointer(value); }
        }

        private static IntPtr StringToPointer(string value)
        {
            // The extra byte stays zero because new arrays are zero-filled, and this zero is the
            // terminator PointerToString looks for; for "ab" the buffer is 3 bytes.
            byte[] buffer = new byte[Encoding.UTF8.GetByteCount(value) + 1];
            int written = Encoding.UTF8.GetBytes(value, 0, value.Length, buffer, 0);
            IntPtr pointer = Marshal.AllocHGlobal(buffer.Length);
            Marshal.Copy(buffer, 0, pointer, buffer.Length);
            return pointer;
        }

        private static string PointerToString(IntPtr pointer)
        {
            int length = 0;
            // Counts bytes up to the first zero, so any text after a zero byte inside the string
            // is not read back.
            while (Marshal.ReadByte(pointer, length) != 0)
            {
                length += 1;
            }
            byte[] buffer = new byte[length];
            Marshal.Copy(pointer, buffer, 0, buffer.Length);
            return Encoding.UTF8.GetString(buffer);
        }
    }
}
