/*
 * Picks the native wrapper that matches the running platform and pointer width, and offers
 * library-wide calls on top of it. Each call to getInstance creates a new stateless wrapper. This
 * class, LmAdminAttribute and LmAdminContext all reach the native layer through that same
 * selection.
 */
using System;

namespace com.fenrotia.lmadmin
{
    using NonWinNativeMethods32 = Internal.NonWinNativeMethods32.NativeLibraryInterface32;
    using NonWinNativeMethods64 = Internal.NonWinNativeMethods64.NativeLibraryInterface64;
    using WinNativeMethods32 = Internal.NativeMethods32.NativeLibraryInterface32;
    using WinNativeMethods64 = Internal.NativeMethods64.NativeLibraryInterface64;

    public class LmAdminAPI
    {
        public static bool IsNonWindows
        {
            get
            {
                PlatformID platform = Environment.OSVersion.Platform;
                // Unix and MacOSX count as non-Windows, and so does the raw value 128 when the
                // platform is compared as an integer. Every other platform uses the Windows
                // wrappers.
                return platform == PlatformID.Unix || platform == PlatformID.MacOSX || (int)platform == 128;
            }
        }

        internal static Internal.NativeLibraryInterface getInstance()
        {
            if (IsNonWindows)
            {
                // IntPtr.Size is 4 in a 32-bit process. Any other size, such as 8, selects the
                // 64-bit wrapper.
                return (IntPtr.Size != 4) ? (Internal.NativeLibraryInterface)new NonWinNativeMethods64() :
            new NonWinNativeMethods32();
            }
            else
            {
                return (IntPtr.Size != 4) ? (Internal.NativeLibraryInterface)new WinNativeMethods64() :
            new WinNativeMethods32();
            }
        }

        public static void cleanup()
        {
            getInstance().native_fenrotia_lmadmin_cleanup();
        }

        public static void configure(LmAdminAttribute attribute)
        {
            IntPtr attr = attribute == null ? IntPtr.Zero : attribute.getNativePointerReference();

            int result = getInstance().native_fenrotia_lmadmin_configure(attr);
            // Any non-zero status is thrown along with its code, so callers can compare
            // getStatusCode against the status codes in LmAdminConstants.
            if (result != 0)
            {
                throw new LmAdminException(result, "fenrotia_lmadmin_configure failed");
            }
        }
    }
}
