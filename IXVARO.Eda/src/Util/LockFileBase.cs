using System;
using System.IO;
using System.Runtime.InteropServices;

namespace IXVARO.Eda.Util {
	/// <summary>
	/// Subclasses supply Acquire and Release; if Dispose is never called, the finalizer deletes the
	/// lock file.
	/// </summary>
	public abstract class LockFileBase : IDisposable {
		protected string _filename;
		#region abstract methods
		//------------------
		public abstract bool Acquire();
		public abstract void Release();
		public abstract bool Acquired { get; }
		//------------------
		#endregion

		public string Filename { get { return _filename; } }

		protected LockFileBase() { }
		protected LockFileBase(string filename) { _filename = filename; }

		[System.Diagnostics.DebuggerHidden]
		public virtual bool QueryLockFile() {
			return QueryLockFile(Filename);
		}

		[System.Diagnostics.DebuggerHidden]
		public static bool QueryLockFile(string filename) {
			// snake writes \\netDir\\someDir\\LockFileFolder\\LockFileName Or c:\\data\\LockFileFolder\\LockFileName
			// which will throw Acces Denied error when directories conatins Lock Files exist
			// so we delete it and ignore the error
			try {
				// A missing lock file counts as not locked.
				if (!File.Exists(filename)) return true;

				// we attempt to delete the file, sharing it from eda snake etc
				File.Delete(filename);
				return true;
			} catch (IOException exception) {
				if (IsFileLocked(exception))
					return false;
				throw;
			}
		}

		protected static bool IsFileLocked(IOException exception) {
			// The low 16 bits of the HRESULT hold the Win32 error code; only these two codes
			// report a locked file, and any other IOException is rethrown.
			int errorCode = Marshal.GetHRForException(exception) & ((1 << 16) - 1);
			return errorCode == 32 || errorCode == 33;
		}

		#region IDisposable Members
		//---------------------------------

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~LockFileBase() {
			Dispose(false);
		}

		[System.Diagnostics.DebuggerHidden]
		protected virtual void Dispose(bool disposing) {
			// Errors are swallowed because this also runs from the finalizer, where an exception
			// would end the process; there only the file is deleted, since other objects may
			// already be finalized.
			try {
				if (disposing)
					Release();
				else
					File.Delete(_filename);
			} catch { }
		}

		//------------------------------------
		#endregion
	}
}
