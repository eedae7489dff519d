/*
 * Serializes access to a store file with a named system mutex that is acquired on each call and
 * released when the returned Lock is disposed. The Global scope prefixes the name with Global\ so
 * the mutex is shared across Windows sessions.
 */
using System;
using System.Threading;

namespace DiscoveryPortal.Infrastructure.Store;

internal sealed class LockManager {
	public enum LockScope {
		Local,
		Global,
	}

	private readonly string name;
	private readonly LockScope scope;

	public LockManager(string name, LockScope scope) {
		this.name = name;
		this.scope = scope;
	}

	public Lock Lock() {
		var mutex = new Mutex(false, GetName(name, scope));
		mutex.WaitOne();

		return new Lock(mutex);
	}

	private string GetName(string name, LockScope scope) {
		if (scope.Equals(LockScope.Global)) {
			return @$"Global\{name}";
		}

		return name;
	}
}

internal sealed class Lock : IDisposable {
	private readonly Mutex mutex;
	private bool disposedValue;

	public Lock(Mutex mutex) {
		this.mutex = mutex;
	}

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	private void Dispose(bool disposing) {
		if (!disposedValue) {
			if (disposing) {
				// ReleaseMutex must run on the thread that called WaitOne, so the Lock has to be
				// disposed on the acquiring thread.
				mutex.ReleaseMutex();
				mutex.Dispose();
			}

			disposedValue = true;
		}
	}
}
