/*
 * COM-visible disposable holder for one store expander: Dispose disposes the held expander when
 * there is one and then drops the reference, so a second call does nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace IxvaroMimeStoreExpander
{
    [ComVisible(true), Guid("6AEC3992-1F32-4429-9D24-71EB0515C0B7"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class MimeStoreExpander: IDisposable
    {
        #region Private Fields

        private IxvaroMimeStoreExpanderBase mimeStoreExpander = null;

        #endregion Private Fields

    #region IDispose Interface

        public void Dispose()
        {
            if (mimeStoreExpander != null)
            {
                mimeStoreExpander.Dispose();
            }
            mimeStoreExpander = null;
        }

    #endregion
    }
}
