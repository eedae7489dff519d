/*
 * Opens a lock file read-only and retries after short random pauses until the open succeeds.
 * Release, which the base class's Dispose also calls, closes the stream and clears the flag.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Threading;

namespace IXVARO.Eda.Util {
	public class MultiLockFile : LockFileBase {

		private Random _random;
		private FileStream _stream;
		private bool  _acquired;
		private const int MaxAttempts = 10;

		public MultiLockFile(string filename) : base(filename) {
			_random = new Random(DateTime.Now.Millisecond);
		}

		public override bool Acquire() {
			int attempt = 0;
			// The first call passes attempt 1. Attempts 1 to 10 return false on an IO or access
			// error, and the eleventh rethrows it, so there are at most 11 tries, each pause
			// shorter than 250 ms.
			if (!_acquired) while (!Acquire(++attempt)) Thread.Sleep(_random.Next(250));
			return _acquired;
		}

		private bool Acquire(int attempt) {
			try {
				if (!File.Exists(_filename)) {
					var dirName = Path.GetDirectoryName(_filename);
					if (!Directory.Exists(dirName)) Directory.CreateDirectory(dirName);
				}
				_stream = new FileStream(_filename, FileMode.OpenOrCreate, FileAccess.Read);
				_acquired = true;
				return true;
			} catch (UnauthorizedAccessException) {
				// Legacy Eda...
				if (attempt > MaxAttempts)
					throw;
				return false;
			} catch (IOException) {
				if (attempt > MaxAttempts)
					throw;
				return false;
			}
		}

		public override void Release() {
			if (_acquired) {
				try {
					_stream.Close(); _stream = null;
				} finally { _acquired = false; }
			}
		}

		public override bool Acquired { get { return _acquired; } }

	}
}
