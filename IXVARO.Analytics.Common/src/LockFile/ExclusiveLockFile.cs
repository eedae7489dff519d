using System;
using System.IO;
using System.Text;

namespace IXVARO.Analytics.Common.LockFile
{
    /// <summary>
    /// Represents a file used to mediate cooperative access to a file system
    /// resource (such as a database) exclusively. Although the implementation
    /// is available on both Windows and Unix, the implementation is likely to
    /// exhibit slightly different behavior between these interfaces.
    /// </summary>
    public class ExclusiveLockFile : LockFileBase
    {
        /// <summary>A format string for documenting which processes have acquired a lock.</summary>
        private const string LockedByFormatString = "'{0}' (user: {1})";

        /// <summary>Stores a value indicating if this lockfile is actually acquired or not.</summary>
        private bool _acquired;

        /// <summary>Stores a value indicating where this lockfile was acquired.</summary>
        private string _lockedBy;

        /// <summary>
        /// Stores the filestream that represents our lockfile. This stream is locked upon acquisition, and
        /// is never released until Release is called.
        /// </summary>
        private FileStream _stream;

        #region LockFileBase Implementation
        /// <summary>
        /// Retrieves an indicator of whether or not this object has acquired the underlying file.
        /// </summary>
        public override bool Acquired
        {
            get { return _acquired; }
        }
        #endregion

        #region Public Members
        /// <summary>
        /// If an attempt to acquire this lockfile failed because another holder has it locked, this
        /// contains the information that holder wrote to the file. It is null until such a failed attempt.
        /// </summary>
        public string LockedBy
        {
            get { return _lockedBy; }
        }

        public ExclusiveLockFile(string filename) : base(filename) { }
        #endregion

        #region Public Methods
        /// <summary>
        /// Attempts to acquires a lock on the lockfile. The underlying file is guaranteed to be exclusively locked
        /// if this method returns true.
        /// </summary>
        /// <returns>true if this object successfully acquired a lock.</returns>
        public override bool Acquire()
        {
            // no need to wait, we have acquired already.
            if (_acquired) return true;
            // Only sharing and lock violations give false. Other IO errors propagate, and any
            // non-IO error is wrapped in an IOException.
            try
            {
                if (!File.Exists(Filename))
                {
                    // Make sure the directory exists, or we will have nowhere to write our
                    // file.
                    var directory = Path.GetDirectoryName(Filename);
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                        Directory.CreateDirectory(directory);
                }

                // The lock for this file should *NEVER* be released until Release() is called.
                _stream = new FileStream(Filename, FileMode.Create, FileAccess.ReadWrite);
                // Locking a length of zero relies on the FileMode.Create open having failed
                // already with a sharing violation when another holder has the file open.
                _stream.Lock(0, 0);

                // Write arbitrary information (why this object was acquired) to the file
                WriteLockInformation();

                // If we come to this point, we successfully acquired the lock since no
                // exception was raised.
                _acquired = true;
            }
            catch (IOException exception)
            {
                // A lock held by someone else counts as not acquired, and doesn't throw
                // an exception.
                if (IsFileLocked(exception))
                {
                    _acquired = false;
                    // The holder text is read right after the failure, so it may be stale if the
                    // holder releases in between.
                    _lockedBy = RetrieveLockInformation();
                }
                else
                    throw;
            }
            catch (Exception exception)
            {
                // An already-acquired stream may be left open if WriteLockInformation throws,
                // because _acquired stays false.
                throw new IOException(string.Format("Unknown exception occurred attempting to acquire lock on file: {0}", Filename), exception);
            }
            return _acquired;
        }

        /// <summary>
        /// Releases a lock on the backing file
        /// </summary>
        public override void Release()
        {
            // Just ignore release requests on a un-owned file.
            if (!_acquired) return;
            try
            {
                // Release our handle on the filesystem
                _stream.Unlock(0, 0);
                _stream.Close();
                // Setting the stream to null happens before the delete, so a failed delete still
                // leaves no handle open. The finally block still clears the flag.
                _stream = null;

                // Try and delete the file
                File.Delete(Filename);
            }
            finally
            {
                _acquired = false;
            }
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Writes arbitrary data to our locked file
        /// </summary>
        private void WriteLockInformation()
        {
            // Formats the machine and the user as a string
            var bytes = new UTF8Encoding(true).GetBytes(string.Format(LockedByFormatString, Environment.MachineName, Environment.UserName));
            // Write the host/user id, so we can tell which entity has acquired this lock.
            _stream.Write(bytes, 0, bytes.Length);
            // Flushing makes the holder text visible to readers that open the file with shared
            // access.
            _stream.Flush();
        }

        /// <summary>
        /// Retrieves the arbitrary lock information from a lockfile that we've failed to acquire.
        /// </summary>
        /// <returns>The arbitrary string placed in the file</returns>
        private string RetrieveLockInformation()
        {
            // This is the error handling path, and our main concern is acquiring the lock in 
            // the first place, so failures here are reported rather than thrown.
            try
            {
                // This shouldn't happen
                if (!File.Exists(Filename))
                    return "<No Lock File Present>";

                // Open it keeping full sharing, since this lock file is likely to be held open otherwise.
                // This operation is for informational purposes.
                using (var stream = new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Assume we'll never write a lot of data to this guy, dump it all at once.
                    var bytes = new byte[stream.Length];
                    // A single Read may return fewer bytes, which is acceptable for this
                    // informational text only.
                    stream.Read(bytes, 0, bytes.Length);
                    // UTF8 decoding treats the byte-order mark written by the encoder as the
                    // text's start.
                    return new UTF8Encoding(true).GetString(bytes);
                }
            }
            catch (Exception exception)
            {
                // This isn't supposed to happen, let's return an designator that makes sense within the scope of this method.
                return string.Format("<Could not retrieve lock info. Reason: {0}>", exception.Message);
            }
        }
        #endregion
    }
}
