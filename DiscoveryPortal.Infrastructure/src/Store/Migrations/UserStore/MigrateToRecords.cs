/*
 * One-time user-store migration that rewrites stored Relativity login credentials as a record,
 * then stores a true flag under its own key in the user migrator's collection.
 */
using DiscoveryPortal.Domain.Relativity;

namespace DiscoveryPortal.Infrastructure.Store.Migrations.UserStore;

internal sealed class MigrateToRecords : IUserDataStoreMigration {
	private static readonly IDataStoreKey migrationKey = GenericKey.InCollection(Store.Migrations.UserStore.UserDataStoreMigrator.CollectionName, "migrateToRecords");

	public bool HasRun(IUserDataStore dataStore) {
		var record = dataStore.Read<ValueRecord<bool>>(migrationKey);

		// An absent flag means the migration has not run.
		if (record == null) {
			return false;
		}

		return record.Value;
	}

	public void Migrate(IUserDataStore dataStore) {
		if (HasRun(dataStore)) {
			return;
		}

		Migrate<RelativityLoginCredentials>(dataStore, SecureApplicationSettings.Application.RelativityLogin);

		dataStore.Store(migrationKey, ValueRecord.Bool(true));
	}

	private void Migrate<T>(IUserDataStore dataStore, SecureApplicationSettings.Application application) where T : class, new() {
		var key = new SecureApplicationSettings(application);
		// Reading through a secure key finds either stored format.
		var secureLoginCredentials = dataStore.Read<T>(key);

		if (secureLoginCredentials == null) {
			return;
		}

		// Delete is not overridden, so it removes the entry with cipher and entropy under the
		// plain key; Store then writes an encrypted string record under the encoded key.
		dataStore.Delete(key);
		dataStore.Store(key, secureLoginCredentials);
	}
}
