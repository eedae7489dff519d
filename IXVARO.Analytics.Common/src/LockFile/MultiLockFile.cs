using System;
using System.IO;
using System.Threading;

namespace IXVARO.Analytics.Common.LockFile
{
    /// <summary>
    /// Represents a lockfile used to cooperatively lock a set of resources on a file system
    /// (such as databases). Although the implementation is available on both Windows and Unix, the 
    /// implementation is likely to exhibit slightly different behavior between these interfaces.
    /// </summary>
    public class MultiLockFile : LockFileBase
    {
        /// <summary>Stores how many attempts at acquiring the lock will be made before giving up.</summary>
        private const int MaxAttempts = 10;

        /// <summary>A central source of randomness to smooth the acquisition.</summary>
        private readonly Random _random;

        /// <summary>
        /// Stores the stream that represents our lockfile. This stream is held open upon acquisition, and
        /// is never closed until Release is called.
        /// </summary>
        private FileStream _stream;

        /// <summary>
        /// Stores a value indicating if this object successfully acquired a lock.
        /// </summary>
        private bool _acquired;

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
        /// Constructs a new instance with the specified filename as the backing file for the lock.
        /// </summary>
        /// <param name="filename">The filename that will be used to mediate the lock</param>
        public MultiLockFile(string filename) 
            : base(filename)
        {
            // Seeding from the millisecond gives separate processes differing delays, though
            // instances created in the same millisecond share a sequence.
            _random = new Random(DateTime.Now.Millisecond);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Attempts to acquire a lock on the lockfile, retrying with a random delay until
        /// the maximum number of attempts is exceeded.
        /// </summary>
        /// <returns>true if the lock is successfully acquired.</returns>
        public override bool Acquire()
        {
            var attempt = 0;

            // We've already acquired, just ignore.
            if (_acquired) return true;
            // Attempts start at 1. Failures return false through attempt 10, and attempt 11
            // rethrows, so the loop never gives false. It either succeeds or throws after about 11
            // tries.
            while (!Acquire(++attempt))
                // Wait between 0ms and 249ms. Arbitrarily chosen.
                Thread.Sleep(_random.Next(250));
            return _acquired;
        }

        /// <summary>
        /// Private helper method to acquire a lock on the lockfile on a per-attempt basis.
        /// </summary>
        /// <param name="attempt">The number of current sequential lock attempts</param>
        /// <returns>True if the lock is successfully acquired</returns>
        private bool Acquire(int attempt)
        {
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

                // Opening with default Read sharing lets many readers hold the file together but
                // blocks any writer, such as an ExclusiveLockFile using Create.
                _stream = new FileStream(Filename, FileMode.OpenOrCreate, FileAccess.Read);
                _acquired = true;
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // Access denied is treated as a failed attempt so that it is retried
                // until the maximum number of attempts is exceeded.
                if (attempt > MaxAttempts) throw;
                return false;
            }
            catch (IOException)
            {
                // Other I/O failures are retried as well.
                if (attempt > MaxAttempts) throw;
                return false;
            }
        }

        /// <summary>
        /// Releases the lock on the lock file, allowing other processes to acquire their own locks.
        /// </summary>
        public override void Release()
        {
            // Just ignore release requests on an unowned file
            if (!_acquired) return;
            
            try
            {
                // We're done, close the stream.
                _stream.Close();
                _stream = null;
            }
            finally
            {
                _acquired = false;
            }
        }
        #endregion
    }
}
