using System;
using com.fenrotia.licgen.parser.Internal;
using com.fenrotia.utility;

namespace com.fenrotia.licgen.parser
{
    /// <summary>
    /// Context for Sentinel License Generator & Parser operations.
    /// This class provides the main interface for parsing license strings
    /// using the native Sentinel SDK library.
    /// </summary>
    public class LicgenContext
    {
        /// <summary>
        /// Gets whether the current platform is non-Windows (Unix/macOS).
        /// </summary>
        public static bool IsNonWindows
        {
            get
            {
                // PlatformID has no member with value 128, so it is built by cast; some runtimes
                // report Unix as 128, and this lets that value count as non-Windows too.
                PlatformID Unix = (PlatformID)128;
                PlatformID platform = Environment.OSVersion.Platform;
                bool isNonWindows;
                // Every value not matched here, including all Win32 and Windows CE values, is
                // treated as Windows and gets the Windows bindings.
                switch (platform)
                {
                    case PlatformID.MacOSX:
                    case PlatformID.Unix:
                        isNonWindows = true;
                        break;
                    default:
                        isNonWindows = platform == Unix;
                        break;
                }
                return isNonWindows;
            }
        }

        /// <summary>
        /// A new binding object is created on every call; each class only forwards to static
        /// methods, so separate instances share nothing and cost little.
        /// </summary>
        internal static NativeLibraryInterface getInstance()
        {
            NativeLibraryInterface nativeLibraryInterface;
            if (IsNonWindows)
            {
                NativeLibraryInterface native;
                // IntPtr.Size is 4 only in a 32-bit process, so any other size, 8 today, selects
                // the 64-bit binding.
                if (IntPtr.Size != 4)
                {
                    native = new com.fenrotia.licgen.parser.Internal.NonWinNativeMethods64.NativeLibraryInterface64();
                }
                else
                {
                    native = new com.fenrotia.licgen.parser.Internal.NonWinNativeMethods32.NativeLibraryInterface32();
                }
                nativeLibraryInterface = native;
            }
            else
            {
                NativeLibraryInterface native;
                if (IntPtr.Size != 4)
                {
                    native = new com.fenrotia.licgen.parser.Internal.NativeMethods64.NativeLibraryInterface64();
                }
                else
                {
                    native = new com.fenrotia.licgen.parser.Internal.NativeMethods32.NativeLibraryInterface32();
                }
                nativeLibraryInterface = native;
            }
            return nativeLibraryInterface;
        }

        /// <summary>
        /// Parses a Sentinel license string and extracts the information.
        /// </summary>
        /// <param name="input">The license string to parse</param>
        /// <returns>The parsed license information as a string</returns>
        /// <exception cref="LicgenException">Thrown when parsing fails</exception>
        public string parse(string input)
        {
            // Must start as zero: if the native call fails it may leave the pointer untouched, and
            // nothing here reads it on failure.
            IntPtr iNTPTR = IntPtr.Zero;
            int num = getInstance().native_fenrotia_licgen_parse(IntPtr.Zero, input, ref iNTPTR);
            if (num != 0)
            {
                // The native status is passed through unchanged, so callers can match it against
                // LicensingConstants.StatusCodes.
                throw new LicgenException(num, "fenrotia_licgen_parse failed");
            }
            // The text is copied into a managed string before the buffer is released; reversing
            // these two steps would read freed memory.
            string str = CustomUTF8Marshal.byteBufferToString(iNTPTR);
            // The buffer is released only on this path: if decoding throws, this call is skipped.
            getInstance().native_fenrotia_licgen_free(iNTPTR);
            return str;
        }
    }
}
