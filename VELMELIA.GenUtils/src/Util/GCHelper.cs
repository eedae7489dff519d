/*
 * Helpers that dispose an object only if it supports IDisposable, and that force a blocking full
 * garbage collection.
 */
using System;

namespace VELMELIA.GenUtils.Util
{
    public static class GCHelper
    {
        public static void DisposeIfDisposable(this object possibleDisposableItem)
        {
            // A null or non-disposable argument fails the pattern and is ignored.
            if (possibleDisposableItem is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }

        public static void PerformFullGC()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The second collection reclaims objects that were released by the finalizers that
            // just ran.
            GC.Collect();
        }
    }
}
