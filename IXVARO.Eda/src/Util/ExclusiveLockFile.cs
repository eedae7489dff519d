/*
 * Takes an exclusive lock on a file and records who holds it. Acquire creates or truncates the
 * file, locks it through an open stream and writes the machine and user name, and the stream stays
 * open until Release unlocks it, closes it and deletes the file. When another process holds the
 * file, Acquire returns false and reads that holder's text into LockedBy. QueryLockFile does the
 * same when the base check fails.
 */
using System;
using System.IO;
using System.Text;

namespace IXVARO.Eda.Util
{
    /// <summary>
    /// Tracks an exlcusively locked lock file.
    /// </summary>
    public class ExclusiveLockFile : LockFileBase
    {
        #region Fields/Constants

        private const string LockedByFormatString = "'{0}' (user: {1})";
        private bool _acquired;
        private string _lockedBy;
        private FileStream _stream;
        #endregion
        #region Properties

        public override bool Acquired
        {
            get
            {
                return _acquired;
            }
        }

        public string LockedBy
        {
            get
            {
                return _lockedBy;
            }
        }
        #endregion

        /// <summary>
        /// Overridden to allow for reading locked by information.
        /// </summary>
        /// <returns></returns>
        public override bool QueryLockFile()
        {
            bool ret = base.QueryLockFile();
            if (!ret)
            {
                this._lockedBy = RetrieveLockInformation();
            }
            return ret;
        }

        public ExclusiveLockFile(string filename) : base(filename) { }
        #region Public Methods

        public override bool Acquire()
        {
            // A repeated call on an instance that already holds the lock returns true without
            // reopening the file.
            if (_acquired)
            {
                return true;
            }

            try
            {
                // Creates any missing parent directory so that FileMode.Create can open the file.
                if (!File.Exists(_filename))
                {
                    string dir = Path.GetDirectoryName(_filename);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                }

                // FileMode.Create truncates any earlier holder text. Default sharing lets other
                // processes read, which RetrieveLockInformation needs, but another writable open
                // fails while this stream stays open.
                _stream = new FileStream(_filename, FileMode.Create, FileAccess.ReadWrite);
                _stream.Lock(0, 0);

                WriteLockInformation();
                _acquired = true;
            }
            catch (IOException ex)
            {
                // When the base class judges the error to be a locked file, the call returns false
                // and records the current holder. Other IO errors propagate, and non-IO errors are
                // wrapped in an IOException.
                if (IsFileLocked(ex))
                {
                    _acquired = false;
                    _lockedBy = RetrieveLockInformation();
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                _acquired = false;
                throw new IOException(string.Format("Unknown exception occurred attempting to acquire lock on file: {0}", _filename), ex);
            }
            return _acquired;
        }

        public override void Release()
        {
            if (!_acquired)
            {
                return;
            }

            try
            {
                _stream.Unlock(0, 0);
                _stream.Close();
                _stream = null;

                // The file is deleted after it is closed, so no lock file is left behind.
                // _acquired is cleared even if unlock, close or delete throws.
                File.Delete(_filename);
            }
            finally
            {
                _acquired = false;
            }
        }
        #endregion

        #region Private Methods

        private void WriteLockInformation()
        {
            // Write the machine name and user name so that this process can query who currently owns the lock.
            Byte[] lockInfo = (new UTF8Encoding(true)).GetBytes(String.Format(LockedByFormatString, Environment.MachineName, Environment.UserName));
            // Flushed at once, so a process that fails to acquire the lock can read the holder's
            // name.
            _stream.Write(lockInfo, 0, lockInfo.Length);
            _stream.Flush();
        }
        private string RetrieveLockInformation()
        {
            try
            {
                if (File.Exists(_filename))
                {
                    using (FileStream rStream = new FileStream(_filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // Reads the whole file as UTF-8. A missing file or a read error gives a
                        // bracketed placeholder text instead of an exception.
                        Byte[] lockInfo = new Byte[rStream.Length];
                        rStream.Read(lockInfo, 0, lockInfo.Length);
                        return new UTF8Encoding(true).GetString(lockInfo);
                    }
                }
                else
                {
                    return "<No Lock File Present>";
                }
            }
            catch (Exception ex)
            {
                return String.Format("<Could not retrieve lock info. Reason: {0}>", ex.Message);
            }
        }
        #endregion

    }
}
