/*
 * Wraps one native admin context tied to a server name and port, and runs queries and posts
 * through it. Each request first converts its text argument to a temporary UTF-8 buffer and frees
 * that buffer right after the native call. It then throws on a non-zero status. Otherwise it
 * copies the returned native buffer into a managed string before releasing it with the library's
 * own free call. The context handle lives until Dispose or the finalizer deletes it.
 */
using System;
using System.Runtime.InteropServices;

namespace com.fenrotia.lmadmin
{
    using CustomUTF8Marshal = utility.CustomUTF8Marshal;

    public class LmAdminContext : IDisposable
    {
        private bool isDisposed;

        /// <summary>
        /// Chains to the three-argument constructor with no attribute, so the native call receives
        /// IntPtr.Zero for attr.
        /// </summary>
        public LmAdminContext(string server_name, int server_port) : this(server_name, server_port, (LmAdminAttribute)null)
        {
        }

        /// <summary>
        /// Field initializers run before any constructor body, so this field is zero when it is
        /// passed by reference to the native create call.
        /// </summary>
        private IntPtr nativeAdminContext = IntPtr.Zero;

        public LmAdminContext(string server_name, int server_port, LmAdminAttribute attribute)
        {
            IntPtr attr = attribute == null ? IntPtr.Zero : attribute.getNativePointerReference();
            int result = LmAdminAPI.getInstance().native_fenrotia_lmadmin_context_new(server_name, server_port, attr, ref nativeAdminContext);
            if (result != 0)
            {
                throw new LmAdminException(result, "fenrotia_lmadmin_context_new failed");
            }
        }

        public IntPtr getNativePointerReference()
        {
            return nativeAdminContext;
        }

        public string get(string scope, string query)
        {
            IntPtr info = new IntPtr();
            IntPtr scopeManagedToUnmanaged = CustomUTF8Marshal.stringToByteBuffer(scope);
            int result = LmAdminAPI.getInstance().native_fenrotia_lmadmin_get(nativeAdminContext, scopeManagedToUnmanaged, query, ref info);
            Marshal.FreeHGlobal(scopeManagedToUnmanaged);
            if (result != 0)
            {
                throw new LmAdminException(result, "fenrotia_lmadmin_get failed");
            }
            // The text is copied out before the native free because the buffer cannot be read
            // afterwards. If info stayed zero, the result is null.
            string inStr = CustomUTF8Marshal.byteBufferToString(info);
            LmAdminAPI.getInstance().native_fenrotia_lmadmin_free(info);
            return inStr;
        }

        public string post(string input)
        {
            IntPtr status = new IntPtr();
            IntPtr inputManagedToUnmanaged = CustomUTF8Marshal.stringToByteBuffer(input);
            int result = LmAdminAPI.getInstance().native_fenrotia_lmadmin_post(nativeAdminContext, inputManagedToUnmanaged, ref status);
            Marshal.FreeHGlobal(inputManagedToUnmanaged);
            if (result != 0)
            {
                throw new LmAdminException(result, "fenrotia_lmadmin_post failed");
            }
            string inStr = CustomUTF8Marshal.byteBufferToString(status);
            LmAdminAPI.getInstance().native_fenrotia_lmadmin_free(status);
            return inStr;
        }

        /// <summary>
        /// The isDisposed guard and the zeroed handle stop the context from being deleted twice
        /// when Dispose is called more than once.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (nativeAdminContext != IntPtr.Zero)
                {
                    LmAdminAPI.getInstance().native_fenrotia_lmadmin_context_delete(nativeAdminContext);
                    nativeAdminContext = IntPtr.Zero;
                }

                isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~LmAdminContext()
        {
            Dispose(false);
        }
    }
}
