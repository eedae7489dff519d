/*
 * Runs, in list order, each contained machine-store migration whose HasRun reports false. Migrate
 * returns at once when the list is null or empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace DiscoveryPortal.Infrastructure.Store.Migrations;

internal sealed class MachineDataStoreMigrator : IMachineDataStoreMigration {
	internal readonly List<IMachineDataStoreMigration> migrations;

	public const string CollectionName = "machineDataStoreMigrations";

	public bool HasRun(IMachineDataStore dataStore) {
		// Returns true when the list exists and at least one migration reports that it has not
		// run.
		return migrations != null && migrations.Any(migration => !migration.HasRun(dataStore));
	}

	public void Migrate(IMachineDataStore dataStore) {
		if (migrations == null || !migrations.Any()) {
			return;
		}

		foreach (var migration in migrations.Where(m => !m.HasRun(dataStore))) {
			migration.Migrate(dataStore);
		}
	}
}
