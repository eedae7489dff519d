// Stand-in for EWF.Handle, the .NET binding of libewf (the Expert Witness / EnCase E01, L01 image
// reader), which no registry serves: glob the segment files of an image, open them read-only, read
// and seek the media data, and tell its size and media type. The work is done by the native libewf
// (Debian package libewf2) through P/Invoke; without it, Open throws DllNotFoundException.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace EWF
{
    public class Handle : IDisposable
    {
        private const string Lib = "libewf";

        public enum AccessFlags
        {
            Read = 0x01,
            Write = 0x02,
            Resume = 0x10,
        }

        /// <summary>libewf's media types; LOGICAL is an L01 file set ("single files").</summary>
        public enum MediaType
        {
            EWF_MEDIA_TYPE_REMOVABLE = 0x00,
            EWF_MEDIA_TYPE_FIXED = 0x01,
            EWF_MEDIA_TYPE_OPTICAL = 0x03,
            EWF_MEDIA_TYPE_LOGICAL = 0x0e,
            EWF_MEDIA_TYPE_MEMORY = 0x10,
        }

        private IntPtr handle;

        public Handle()
        {
            IntPtr error = IntPtr.Zero;
            if (libewf_handle_initialize(out handle, ref error) != 1)
                throw Error("initialize", error);
        }

        /// <summary>All segment files of the image whose first segment is
        /// <paramref name="filename"/> (e.g. image.E01, image.E02, ...).</summary>
        public static string[] Glob(string filename)
        {
            IntPtr error = IntPtr.Zero;
            byte[] name = Encoding.UTF8.GetBytes(filename);
            if (libewf_glob(name, (UIntPtr)name.Length, 0, out IntPtr list, out int count, ref error) != 1)
                throw Error("glob", error);
            try
            {
                var names = new string[count];
                for (int i = 0; i < count; i++)
                {
                    names[i] = PtrToUtf8(Marshal.ReadIntPtr(list, i * IntPtr.Size));
                }
                return names;
            }
            finally
            {
                libewf_glob_free(list, count, ref error);
                if (error != IntPtr.Zero) libewf_error_free(ref error);
            }
        }

        public void Open(string[] filenames, int flags)
        {
            IntPtr error = IntPtr.Zero;
            if (libewf_handle_open(handle, filenames, filenames.Length, flags, ref error) != 1)
                throw Error("open", error);
        }

        public ulong GetMediaSize()
        {
            IntPtr error = IntPtr.Zero;
            if (libewf_handle_get_media_size(handle, out ulong size, ref error) != 1)
                throw Error("get media size", error);
            return size;
        }

        public int GetMediaType()
        {
            IntPtr error = IntPtr.Zero;
            if (libewf_handle_get_media_type(handle, out byte type, ref error) != 1)
                throw Error("get media type", error);
            return type;
        }

        public long GetOffset()
        {
            IntPtr error = IntPtr.Zero;
            if (libewf_handle_get_offset(handle, out long offset, ref error) != 1)
                throw Error("get offset", error);
            return offset;
        }

        /// <summary>Seeks the media data; whence as SeekOrigin (Begin, Current, End).</summary>
        public long SeekOffset(long offset, SeekOrigin origin)
        {
            IntPtr error = IntPtr.Zero;
            long result = libewf_handle_seek_offset(handle, offset, (int)origin, ref error);
            if (result < 0)
                throw Error("seek offset", error);
            return result;
        }

        /// <summary>Reads up to <paramref name="size"/> bytes of media data at the current offset
        /// into the start of <paramref name="buffer"/>; returns the count read.</summary>
        public int ReadBuffer(byte[] buffer, int size)
        {
            IntPtr error = IntPtr.Zero;
            long read = (long)libewf_handle_read_buffer(handle, buffer, (UIntPtr)Math.Min(size, buffer.Length), ref error);
            if (read < 0)
                throw Error("read buffer", error);
            return (int)read;
        }

        public void Close()
        {
            if (handle == IntPtr.Zero) return;
            IntPtr error = IntPtr.Zero;
            if (libewf_handle_close(handle, ref error) != 0)
                throw Error("close", error);
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
            {
                IntPtr error = IntPtr.Zero;
                libewf_handle_free(ref handle, ref error);
                if (error != IntPtr.Zero) libewf_error_free(ref error);
                handle = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }

        ~Handle()
        {
            if (handle != IntPtr.Zero)
            {
                IntPtr error = IntPtr.Zero;
                libewf_handle_free(ref handle, ref error);
            }
        }

        private static IOException Error(string what, IntPtr error)
        {
            string text = "libewf: unable to " + what + ".";
            if (error != IntPtr.Zero)
            {
                var buffer = new byte[1024];
                if (libewf_error_sprint(error, buffer, (UIntPtr)buffer.Length) > 0)
                {
                    text = Encoding.UTF8.GetString(buffer, 0, Array.IndexOf(buffer, (byte)0) is int end && end >= 0 ? end : buffer.Length);
                }
                libewf_error_free(ref error);
            }
            return new IOException(text);
        }

        private static string PtrToUtf8(IntPtr ptr)
        {
            int length = 0;
            while (Marshal.ReadByte(ptr, length) != 0) length++;
            var bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        [DllImport(Lib)] private static extern int libewf_handle_initialize(out IntPtr handle, ref IntPtr error);
        [DllImport(Lib)] private static extern int libewf_handle_free(ref IntPtr handle, ref IntPtr error);
        [DllImport(Lib)] private static extern int libewf_handle_open(IntPtr handle, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] filenames, int numberOfFilenames, int accessFlags, ref IntPtr error);
        [DllImport(Lib)] private static extern int libewf_handle_close(IntPtr handle, ref IntPtr error);
        [DllImport(Lib)] private static extern IntPtr libewf_handle_read_buffer(IntPtr handle, byte[] buffer, UIntPtr bufferSize, ref IntPtr error);
        [DllImport(Lib)] private static extern long libewf_handle_seek_offset(IntPtr handle, long offset, int whence, ref IntPtr error);
        [DllImport(Lib)] private static extern int libewf_handle_get_offset(IntPtr handle, out long offset, ref IntPtr error);
        [DllImport(Lib)] private static extern int libewf_handle_get_media_size(IntPtr handle, out ulong mediaSize, ref IntPtr error);
        [DllImport(Lib)] private static extern int libewf_handle_get_media_type(IntPtr handle, out byte mediaType, ref IntPtr error);
        [DllImport(Lib)] private static extern int libewf_glob(byte[] filename, UIntPtr filenameLength, byte format, out IntPtr filenames, out int numberOfFilenames, ref IntPtr error);
        [DllImport(Lib)] private static extern int libewf_glob_free(IntPtr filenames, int numberOfFilenames, ref IntPtr error);
        [DllImport(Lib)] private static extern int libewf_error_sprint(IntPtr error, byte[] buffer, UIntPtr size);
        [DllImport(Lib)] private static extern void libewf_error_free(ref IntPtr error);
    }
}
