/*
 * Secure store over the per-user store file, locked by a Local-scope mutex whose plain name is not
 * shared across sessions.
 */
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Infrastructure.Store;

internal class UserDataStore : SecureDataStore, IUserDataStore {
	public UserDataStore(IJsonConvert jsonConvert) : base(Paths.UserStoreFile, new LockManager("DiscoveryPortal.UserDataStore", LockManager.LockScope.Local), jsonConvert) {
	}
}
