/*
 * Owns one native attribute handle for its whole lifetime. The constructor creates it, set stores
 * key/value pairs on it, and Dispose or the finalizer deletes it once. Other objects borrow the
 * handle through getNativePointerReference, as LmAdminAPI.configure and the LmAdminContext
 * constructor do.
 */
using System;
using System.Runtime.InteropServices;

namespace com.fenrotia.lmadmin
{
    using CustomUTF8Marshal = utility.CustomUTF8Marshal;

    public class LmAdminAttribute : IDisposable
    {
        private bool isDisposed;

        private IntPtr nativeLmAdminAttribute = IntPtr.Zero;

        public LmAdminAttribute()
        {
            // The field is already zero from its initializer and gets filled by reference. A
            // non-zero status makes the constructor throw.
            int result = LmAdminAPI.getInstance().native_fenrotia_lmadmin_attr_new(ref nativeLmAdminAttribute);
            if (result != 0)
            {
                throw new LmAdminException(result, "fenrotia_lmadmin_attr_new failed");
            }
        }

        public IntPtr getNativePointerReference()
        {
            return nativeLmAdminAttribute;
        }

        public void set(string key, string value)
        {
            IntPtr valueManagedToUnmanaged = CustomUTF8Marshal.stringToByteBuffer(value);
            int result = LmAdminAPI.getInstance().native_fenrotia_lmadmin_attr_set(nativeLmAdminAttribute, key, valueManagedToUnmanaged);
            // The temporary UTF-8 copy of value is released before the status is checked, so it is
            // also freed when the call fails.
            Marshal.FreeHGlobal(valueManagedToUnmanaged);
            if (result != 0)
            {
                throw new LmAdminException(result, "fenrotia_lmadmin_attr_set failed");
            }
        }

        ~LmAdminAttribute()
        {
            Dispose(false);
        }

        protected void Dispose(bool disposing)
        {
            // isDisposed makes every call after the first return at once, and the handle is zeroed
            // after deletion, so it is deleted only once.
            if (!isDisposed)
            {
                if (nativeLmAdminAttribute != IntPtr.Zero)
                {
                    LmAdminAPI.getInstance().native_fenrotia_lmadmin_attr_delete(nativeLmAdminAttribute);
                    nativeLmAdminAttribute = IntPtr.Zero;
                }

                isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
