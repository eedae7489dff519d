using System;
using System.IO;
using System.Runtime.InteropServices;

namespace IXVARO.Analytics.Common.LockFile
{
    /// <summary>
    /// Represents a file used to mediate cooperative access to a file system resource 
    /// (such as a database). 
    /// </summary>
    public abstract class LockFileBase : IDisposable
    {
        #region IDisposable Implementation
        /// <summary>
        /// Release the handle on the file before we dispose of the object so
        /// the next holder has a chance to acquire one.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~LockFileBase()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Dispose never throws. Release errors are swallowed so that disposal cannot fail.
            try
            {
                // A finalizer call (disposing false) never releases the lock, because the stream
                // may already be finalized. The lock is freed only when the handle closes.
                if (disposing && Acquired)
                    Release();
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// The path to the file that is used to mediate the lock.
        /// </summary>
        public string Filename { get; protected set; }

        protected LockFileBase() { }
        protected LockFileBase(string filename)
        {
            Filename = filename;
        }

        /// <summary>
        /// Determines whether the file on disk represented by the non-static <code>Filename</code>
        /// is unlocked, deleting it if it is present and not locked.
        /// </summary>
        /// <returns>True if the file is unlocked at the moment</returns>
        public virtual bool QueryLockFile()
        {
            return QueryLockFile(Filename);
        }

        /// <summary>
        /// Determines whether the file on disk represented by <code>filename</code> is unlocked,
        /// deleting it if it is present and not locked.
        /// </summary>
        /// <param name="filename">The location of the file to poll</param>
        /// <returns>True if the file is unlocked at the moment</returns>
        public static bool QueryLockFile(string filename)
        {
            try
            {
                if (!File.Exists(filename)) return true;
                // Deleting succeeds only when no holder has the file open, so a successful delete
                // doubles as the unlocked test. As a side effect the file is removed.
                File.Delete(filename);
                return true;
            }
            catch (IOException exception)
            {
                if (IsFileLocked(exception))
                    return false;
                throw;
            }
        }

        /// <summary>
        /// Determines if an exception is thrown because the file we are trying to acquire
        /// a lock on is already locked.
        /// </summary>
        /// <param name="exception">The exception to examine</param>
        /// <returns>True if the exception thrown is because already locked, false if thrown for another reason.</returns>
        protected static bool IsFileLocked(IOException exception)
        {
            // The low 16 bits of the HRESULT carry the Win32 error code. Two codes are accepted
            // here: 0x0020 for a sharing violation and 0x0021 for a lock violation.
            var hresult = Marshal.GetHRForException(exception) & 0xFFFF;
            // Sharing violations come back as: 0x0020
            // Lock violations come back as: 0x0021
            return hresult == 0x0020 || hresult == 0x0021;
        }

        /// <summary>True if this object is currently holding an acquired lock.</summary>
        public abstract bool Acquired { get; }

        /// <summary>
        /// Acquires a lock on the lock file.
        /// </summary>
        /// <returns>True if the lock was successfully acquired, false if not</returns>
        public abstract bool Acquire();

        /// <summary>
        /// Releases the lock on the lock file, allowing other processes to acquire their
        /// own locks. Should not throw an exception if called successively.
        /// </summary>
        public abstract void Release();
    }
}
