// Stand-in for the licence-string parser's native entry points (the vendor's native licensing
// SDK, which is not in the repo and can't be had). Every parse is refused with a failure status;
// nothing is ever decoded here.
using System;

namespace com.fenrotia.licgen.parser.Internal
{
    /// <summary>
    /// Windows entry points, used by the NativeMethods32 and NativeMethods64 bindings.
    /// </summary>
    internal static class NativeMethods
    {
        internal static int fenrotia_licgen_parse(IntPtr licgen_context, string input, ref IntPtr ptrInfoRef)
        {
            return (int)LicensingConstants.StatusCodes.FENROTIA_LICGEN_FAIL;
        }

        internal static void fenrotia_licgen_free(IntPtr buffer)
        {
        }
    }

    /// <summary>
    /// Unix and macOS entry points, used by the NonWinNativeMethods32 and NonWinNativeMethods64
    /// bindings.
    /// </summary>
    internal static class NonWinNativeMethods
    {
        internal static int fenrotia_licgen_parse(IntPtr licgen_context, string input, ref IntPtr ptrInfoRef)
        {
            return (int)LicensingConstants.StatusCodes.FENROTIA_LICGEN_FAIL;
        }

        internal static void fenrotia_licgen_free(IntPtr buffer)
        {
        }
    }
}
