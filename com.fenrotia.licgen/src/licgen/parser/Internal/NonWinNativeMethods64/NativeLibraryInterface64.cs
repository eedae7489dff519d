/*
 * Routes parse and free to NonWinNativeMethods behind NativeLibraryInterface, and
 * LicgenContext.getInstance uses it when IsNonWindows holds and IntPtr.Size is not 4.
 */
using System;

namespace com.fenrotia.licgen.parser.Internal.NonWinNativeMethods64
{
    internal class NativeLibraryInterface64 : NativeLibraryInterface
    {
        public int native_fenrotia_licgen_parse(IntPtr licgen_context, string input, ref IntPtr ptrInfoRef)
        {
            return NonWinNativeMethods.fenrotia_licgen_parse(licgen_context, input, ref ptrInfoRef);
        }

        /// <summary>
        /// The buffer is the pointer that parse returned, and it is released once its text has been
        /// copied out.
        /// </summary>
        public void native_fenrotia_licgen_free(IntPtr buffer)
        {
            NonWinNativeMethods.fenrotia_licgen_free(buffer);
        }
    }
}
