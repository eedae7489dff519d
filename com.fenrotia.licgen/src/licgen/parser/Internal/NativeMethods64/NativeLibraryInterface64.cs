/*
 * Forwards parse and free to NativeMethods behind NativeLibraryInterface, and
 * LicgenContext.getInstance returns it on Windows whenever IntPtr.Size is not 4.
 */
using System;

namespace com.fenrotia.licgen.parser.Internal.NativeMethods64
{
    internal class NativeLibraryInterface64 : NativeLibraryInterface
    {
        public int native_fenrotia_licgen_parse(IntPtr licgen_context, string input, ref IntPtr ptrInfoRef)
        {
            return NativeMethods.fenrotia_licgen_parse(licgen_context, input, ref ptrInfoRef);
        }

        /// <summary>
        /// LicgenContext.parse calls this only after copying the returned buffer into a managed
        /// string.
        /// </summary>
        public void native_fenrotia_licgen_free(IntPtr buffer)
        {
            NativeMethods.fenrotia_licgen_free(buffer);
        }
    }
}
