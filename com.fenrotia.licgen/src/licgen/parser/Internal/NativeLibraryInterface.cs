using System;

namespace com.fenrotia.licgen.parser.Internal
{
    /// <summary>
    /// Interface for native library method calls.
    /// </summary>
    internal interface NativeLibraryInterface
    {
        /// <summary>
        /// Parses a Sentinel license string natively.
        /// </summary>
        int native_fenrotia_licgen_parse(IntPtr licgen_context, string input, ref IntPtr ptrInfoRef);

        /// <summary>
        /// Frees the memory allocated by the native parse operation.
        /// </summary>
        void native_fenrotia_licgen_free(IntPtr buffer);
    }
}
