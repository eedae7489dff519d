using System;
using System.Runtime.InteropServices;
using System.Text;

namespace com.fenrotia.utility
{
    /// <summary>
    /// Custom UTF-8 marshaling utilities for Sentinel Licensing operations.
    /// </summary>
    public class CustomUTF8Marshal
    {
        /// <summary>
        /// Converts a managed string to a native UTF-8 byte buffer.
        /// </summary>
        /// <param name="managedString">The managed string to convert</param>
        /// <returns>Pointer to the native UTF-8 buffer</returns>
        public static IntPtr stringToByteBuffer(String managedString)
        {
            // A null string maps to a null pointer, the same value byteBufferToString turns back
            // into null.
            if (managedString == null)
                return IntPtr.Zero;

            byte[] bytes = Encoding.UTF8.GetBytes(managedString);
            // One extra byte for the terminator, so "abc" takes 4 bytes; the caller owns the block
            // and must free it with Marshal.FreeHGlobal.
            IntPtr nativeBuffer = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, nativeBuffer, bytes.Length);
            Marshal.WriteByte(nativeBuffer, bytes.Length, 0); // Null terminator

            return nativeBuffer;
        }

        /// <summary>
        /// Converts a native UTF-8 byte buffer to a managed string.
        /// </summary>
        /// <param name="nativeUtf8">Pointer to the native UTF-8 buffer</param>
        /// <returns>The managed string</returns>
        public static String byteBufferToString(IntPtr nativeUtf8)
        {
            if (nativeUtf8.Equals(IntPtr.Zero))
                return null;

            int len = 0;
            // Scans until the first zero byte; the buffer must be terminated or the read runs past
            // its end. For bytes 61 62 00, len is 2.
            while (Marshal.ReadByte(nativeUtf8, len) != 0L)
            {
                len++;
            }

            // An empty buffer, a lone zero byte, gives an empty string, while a null pointer gives
            // null.
            if (len == 0)
                return string.Empty;

            byte[] bytes = new byte[len];
            Marshal.Copy(nativeUtf8, bytes, 0, bytes.Length);

            // Invalid UTF-8 sequences are replaced with U+FFFD rather than raising an error.
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
