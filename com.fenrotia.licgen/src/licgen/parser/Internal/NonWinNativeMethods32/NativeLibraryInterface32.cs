/*
 * Routes parse and free to NonWinNativeMethods for NativeLibraryInterface callers, and
 * LicgenContext.getInstance uses it when IsNonWindows holds and IntPtr.Size is 4.
 */
using System;

namespace com.fenrotia.licgen.parser.Internal.NonWinNativeMethods32
{
    internal class NativeLibraryInterface32 : NativeLibraryInterface
    {
        /// <summary>
        /// LicgenContext.parse reads ptrInfoRef as a UTF-8 string only when this returns 0.
        /// </summary>
        public int native_fenrotia_licgen_parse(IntPtr licgen_context, string input, ref IntPtr ptrInfoRef)
        {
            return NonWinNativeMethods.fenrotia_licgen_parse(licgen_context, input, ref ptrInfoRef);
        }

        public void native_fenrotia_licgen_free(IntPtr buffer)
        {
            NonWinNativeMethods.fenrotia_licgen_free(buffer);
        }
    }
}
