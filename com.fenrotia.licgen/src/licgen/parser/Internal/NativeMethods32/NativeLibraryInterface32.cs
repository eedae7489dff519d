/*
 * Adapts NativeMethods' static parse and free calls to NativeLibraryInterface, and
 * LicgenContext.getInstance returns it on Windows when IntPtr.Size is 4.
 */
using System;

namespace com.fenrotia.licgen.parser.Internal.NativeMethods32
{
    internal class NativeLibraryInterface32 : NativeLibraryInterface
    {
        /// <summary>
        /// A nonzero result makes LicgenContext.parse throw LicgenException without reading
        /// ptrInfoRef.
        /// </summary>
        public int native_fenrotia_licgen_parse(IntPtr licgen_context, string input, ref IntPtr ptrInfoRef)
        {
            return NativeMethods.fenrotia_licgen_parse(licgen_context, input, ref ptrInfoRef);
        }

        public void native_fenrotia_licgen_free(IntPtr buffer)
        {
            NativeMethods.fenrotia_licgen_free(buffer);
        }
    }
}
