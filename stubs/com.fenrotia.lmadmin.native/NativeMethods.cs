// Stand-in for the licence-server admin library's native entry points (the vendor's native
// licensing SDK, which is not in the repo and can't be had). No licence server is reachable
// through it: contexts, queries and commands are refused, and so are attribute handles.
using System;

namespace com.fenrotia.lmadmin.Internal
{
    using Status = LmAdminConstants.fenrotia_lmadmin_status_codes;

    /// <summary>
    /// Windows entry points, used by the NativeMethods32 and NativeMethods64 bindings.
    /// </summary>
    internal static class NativeMethods
    {
        internal static int fenrotia_lmadmin_attr_new(ref IntPtr attr) => (int)Status.FENROTIA_LMADMIN_NOT_SUPPORTED;

        internal static int fenrotia_lmadmin_attr_set(IntPtr attr, string key, IntPtr value) => (int)Status.FENROTIA_LMADMIN_NOT_SUPPORTED;

        internal static void fenrotia_lmadmin_attr_delete(IntPtr attr)
        {
        }

        internal static int fenrotia_lmadmin_configure(IntPtr attr) => (int)Status.FENROTIA_LMADMIN_NOT_SUPPORTED;

        internal static int fenrotia_lmadmin_context_new(string server_name, int server_port, IntPtr attr, ref IntPtr adminContext) => (int)Status.FENROTIA_LMADMIN_NO_SERVER_RUNNING;

        internal static int fenrotia_lmadmin_context_delete(IntPtr adminContext) => (int)Status.FENROTIA_LMADMIN_INVALID_CONTEXT;

        internal static int fenrotia_lmadmin_get(IntPtr adminContext, IntPtr scope, string query, ref IntPtr info) => (int)Status.FENROTIA_LMADMIN_NO_SERVER_RUNNING;

        internal static int fenrotia_lmadmin_post(IntPtr adminContext, IntPtr input, ref IntPtr status) => (int)Status.FENROTIA_LMADMIN_NO_SERVER_RUNNING;

        internal static void fenrotia_lmadmin_free(IntPtr buffer)
        {
        }

        internal static int fenrotia_lmadmin_cleanup() => (int)Status.FENROTIA_LMADMIN_SUCCESS;
    }

    /// <summary>
    /// Unix and macOS entry points, used by the NonWinNativeMethods32 and NonWinNativeMethods64
    /// bindings; they answer exactly as the Windows ones do.
    /// </summary>
    internal static class NonWinNativeMethods
    {
        internal static int fenrotia_lmadmin_attr_new(ref IntPtr attr) => NativeMethods.fenrotia_lmadmin_attr_new(ref attr);

        internal static int fenrotia_lmadmin_attr_set(IntPtr attr, string key, IntPtr value) => NativeMethods.fenrotia_lmadmin_attr_set(attr, key, value);

        internal static void fenrotia_lmadmin_attr_delete(IntPtr attr) => NativeMethods.fenrotia_lmadmin_attr_delete(attr);

        internal static int fenrotia_lmadmin_configure(IntPtr attr) => NativeMethods.fenrotia_lmadmin_configure(attr);

        internal static int fenrotia_lmadmin_context_new(string server_name, int server_port, IntPtr attr, ref IntPtr adminContext) => NativeMethods.fenrotia_lmadmin_context_new(server_name, server_port, attr, ref adminContext);

        internal static int fenrotia_lmadmin_context_delete(IntPtr adminContext) => NativeMethods.fenrotia_lmadmin_context_delete(adminContext);

        internal static int fenrotia_lmadmin_get(IntPtr adminContext, IntPtr scope, string query, ref IntPtr info) => NativeMethods.fenrotia_lmadmin_get(adminContext, scope, query, ref info);

        internal static int fenrotia_lmadmin_post(IntPtr adminContext, IntPtr input, ref IntPtr status) => NativeMethods.fenrotia_lmadmin_post(adminContext, input, ref status);

        internal static void fenrotia_lmadmin_free(IntPtr buffer) => NativeMethods.fenrotia_lmadmin_free(buffer);

        internal static int fenrotia_lmadmin_cleanup() => NativeMethods.fenrotia_lmadmin_cleanup();
    }
}
