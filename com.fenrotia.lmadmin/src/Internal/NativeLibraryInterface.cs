/*
 * Declares one call per native entry point, so code that gets its wrapper from
 * LmAdminAPI.getInstance does not depend on which of the four platform wrappers it holds. Callers
 * in this document treat a returned status of 0 as success and any other value as failure.
 */
using System;

namespace com.fenrotia.lmadmin.Internal
{
    interface NativeLibraryInterface
    {

        int native_fenrotia_lmadmin_attr_new(ref IntPtr attr);

        int native_fenrotia_lmadmin_attr_set(IntPtr attr, string key, IntPtr value);

        void native_fenrotia_lmadmin_attr_delete(IntPtr attr);

        int native_fenrotia_lmadmin_configure(IntPtr attr);

        int native_fenrotia_lmadmin_context_new(string server_name, int server_port, IntPtr attr, ref IntPtr adminContext);

        int native_fenrotia_lmadmin_context_delete(IntPtr adminContext);

        int native_fenrotia_lmadmin_get(IntPtr adminContext, IntPtr scope, string query, ref IntPtr info);

        int native_fenrotia_lmadmin_post(IntPtr adminContext, IntPtr input, ref IntPtr status);

        void native_fenrotia_lmadmin_free(IntPtr buffer);

        int native_fenrotia_lmadmin_cleanup();
    }
}
