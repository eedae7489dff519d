/*
 * Each interface call is passed straight through to NonWinNativeMethods, and whatever that returns
 * is returned. LmAdminAPI.getInstance chooses this wrapper when IsNonWindows is true and
 * IntPtr.Size is 4. It differs from the Windows 32-bit wrapper only in the class it forwards to,
 * so any change to the interface has to be made in all four wrappers alike.
 */
using System;

namespace com.fenrotia.lmadmin.Internal.NonWinNativeMethods32
{

    class NativeLibraryInterface32 : NativeLibraryInterface
    {
        public int native_fenrotia_lmadmin_attr_new(ref IntPtr attr)
        {
            return NonWinNativeMethods.fenrotia_lmadmin_attr_new(ref attr);
        }

        public int native_fenrotia_lmadmin_attr_set(IntPtr attr, string key, IntPtr value)
        {
            return NonWinNativeMethods.fenrotia_lmadmin_attr_set(attr, key, value);
        }

        /// <summary>
        /// This returns nothing, so LmAdminAttribute's disposal has no status to check; it just
        /// clears its handle afterwards.
        /// </summary>
        public void native_fenrotia_lmadmin_attr_delete(IntPtr attr)
        {
            NonWinNativeMethods.fenrotia_lmadmin_attr_delete(attr);
        }

        public int native_fenrotia_lmadmin_configure(IntPtr attr)
        {
            return NonWinNativeMethods.fenrotia_lmadmin_configure(attr);
        }

        public int native_fenrotia_lmadmin_context_new(string server_name, int server_port, IntPtr attr, ref IntPtr adminContext)
        {
            return NonWinNativeMethods.fenrotia_lmadmin_context_new(server_name, server_port, attr, ref adminContext);
        }

        public int native_fenrotia_lmadmin_context_delete(IntPtr adminContext)
        {
            return NonWinNativeMethods.fenrotia_lmadmin_context_delete(adminContext);
        }

        /// <summary>
        /// scope arrives as a pointer to a zero-terminated UTF-8 buffer built by CustomUTF8Marshal,
        /// or as IntPtr.Zero when the scope is null. query stays a managed string.
        /// </summary>
        public int native_fenrotia_lmadmin_get(IntPtr adminContext, IntPtr scope, string query, ref IntPtr info)
        {
            return NonWinNativeMethods.fenrotia_lmadmin_get(adminContext, scope, query, ref info);
        }

        public int native_fenrotia_lmadmin_post(IntPtr adminContext, IntPtr input, ref IntPtr status)
        {
            return NonWinNativeMethods.fenrotia_lmadmin_post(adminContext, input, ref status);
        }

        public void native_fenrotia_lmadmin_free(IntPtr buffer)
        {
            NonWinNativeMethods.fenrotia_lmadmin_free(buffer);
        }

        public int native_fenrotia_lmadmin_cleanup()
        {
            return NonWinNativeMethods.fenrotia_lmadmin_cleanup();
        }

    }
}
