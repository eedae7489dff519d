/*
 * Releases COM runtime wrappers. ReleaseComObject drops a reference and nulls the caller's
 * variable, CleanupGarbage forces collection and finalization, and ComObjectWrapper ties the
 * release to Dispose so a using block frees the object.
 */
namespace IXVARO.Eda.Processes.EDLCompatibility
{
    using System;
    using System.Runtime.InteropServices;

    using VELMELIA.Logging;

    public static class ComHelper
    {
        /// <summary>
        /// The ref parameter lets finally null the caller's own variable even when the release
        /// throws; a non-COM object is only nulled. Errors are logged, not rethrown.
        /// </summary>
        public static void ReleaseComObject<T>(ref T comObject)
            where T : class
        {
            try
            {
                if (comObject != null && Marshal.IsComObject(comObject))
                {
                    Marshal.ReleaseComObject(comObject);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error releasing {typeof(T).Name} COM object: {ex.ToLogMessage()}");
            }
            finally
            {
                comObject = null;
            }
        }

        public static void CleanupGarbage()
        {
            // The second collection reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }

    public class ComObjectWrapper<T> : IDisposable
        where T : class
    {
        private T comObject;

        public ComObjectWrapper(T comObject)
        {
            this.comObject = comObject;
        }

        public T Object
        {
            get
            {
                // After Dispose the field is null, so any later access throws
                // ObjectDisposedException.
                var comObj = this.comObject;
                if (comObj == null)
                {
                    throw new ObjectDisposedException("ComObjectWrapper");
                }
                return comObj;
            }
        }

        public void Dispose()
        {
            // A second Dispose finds the field null and only assigns null again.
            ComHelper.ReleaseComObject(ref this.comObject);
        }
    }
}
