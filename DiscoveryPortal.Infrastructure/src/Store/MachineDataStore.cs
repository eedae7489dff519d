/*
 * Secure store over the machine store file, locked by a Global-scope mutex so that every session
 * shares one lock.
 */
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Infrastructure.Store;

internal class MachineDataStore : SecureDataStore, IMachineDataStore {
	public MachineDataStore(IJsonConvert jsonConvert) : base(Paths.MachineStoreFile, new LockManager("DiscoveryPortal.MachineDataStore", LockManager.LockScope.Global), jsonConvert) {
	}
}
