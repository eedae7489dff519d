/*
 * Holds the user-store migrations, which here is only MigrateToRecords, and Migrate runs each one
 * whose HasRun is false in list order. HasRun is true when any migration still reports false.
 */
using System.Collections.Generic;
using System.Linq;

namespace DiscoveryPortal.Infrastructure.Store.Migrations.UserStore;

internal sealed class UserDataStoreMigrator : IUserDataStoreMigration {
	internal readonly List<IUserDataStoreMigration> migrations = new List<IUserDataStoreMigration>() {
		new MigrateToRecords()
	};

	public const string CollectionName = "userDataStoreMigrations";

	public bool HasRun(IUserDataStore dataStore) {
		return migrations.Any(migration => !migration.HasRun(dataStore));
	}

	public void Migrate(IUserDataStore dataStore) {
		foreach (var migration in migrations.Where(m => !m.HasRun(dataStore))) {
			migration.Migrate(dataStore);
		}
	}
}
