/*
 * Converts between managed strings and zero-terminated UTF-8 buffers in unmanaged memory. Buffers
 * from stringToByteBuffer come from Marshal.AllocHGlobal, so callers release them with
 * Marshal.FreeHGlobal.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace com.fenrotia.utility
{
    public class CustomUTF8Marshal
    {

        public static IntPtr stringToByteBuffer(string managedString)
        {
            if (managedString == null)
                return IntPtr.Zero;

            byte[] byteValue = Encoding.UTF8.GetBytes(managedString);
            // One extra byte holds the terminator. For example, "é" encodes to 2 bytes, so 3 bytes
            // are allocated.
            IntPtr unmanagedString = Marshal.AllocHGlobal(byteValue.Length + 1);
            Marshal.Copy(byteValue, 0, unmanagedString, byteValue.Length);
            Marshal.WriteByte(unmanagedString, byteValue.Length, 0);

            return unmanagedString;
        }

        public static string byteBufferToString(IntPtr nativeUtf8)
        {
            if (nativeUtf8.Equals(IntPtr.Zero))
            {
                return null;
            }

            // Scans up to the first zero byte, so the buffer must be terminated. For example, the
            // bytes 0x68 0x69 0x00 give len 2 and the string "hi".
            int len = 0;
            while (Marshal.ReadByte(nativeUtf8, len) != 0) ++len;

            if (len == 0)
            {
                return string.Empty;
            }

            byte[] buffer = new byte[len];
            Marshal.Copy(nativeUtf8, buffer, 0, buffer.Length);
            return Encoding.UTF8.GetString(buffer);
        }
    }
}
