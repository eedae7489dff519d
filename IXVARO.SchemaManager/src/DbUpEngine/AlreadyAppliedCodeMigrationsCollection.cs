/*
 * Turns code migrations that count as already run into placeholder scripts. A migration counts if
 * its name is in a legacy list of executed migrations or its schema version is below a given
 * version. Each placeholder uses the migration identifier as both name and contents, the same name
 * CodeMigrationSqlScript gets, so both refer to one migration by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbUp.Engine;

namespace IXVARO.SchemaManager.DbUpEngine
{
    internal class AlreadyAppliedCodeMigrationsCollection : ScriptCollection
    {
        private readonly ICodeMigrationProvider codeMigrationProvider;
        private readonly IEnumerable<string> legacyExecutedMigrations;
        private readonly int schemaVersion;

        public AlreadyAppliedCodeMigrationsCollection(ICodeMigrationProvider codeMigrationProvider,
            IEnumerable<string> legacyExecutedMigrations, int schemaVersion)
        {
            this.codeMigrationProvider = codeMigrationProvider;
            this.legacyExecutedMigrations = legacyExecutedMigrations;
            this.schemaVersion = schemaVersion;
        }

        public override IEnumerable<SqlScript> GetScripts()
        {
            var allMigrations = codeMigrationProvider.GetCodeMigrations();

            // migration that was executed is in legacy repository or its version is lower than the one executed
            var codeMigrations = allMigrations
                .Where(k => legacyExecutedMigrations.Contains(k.Name, StringComparer.InvariantCultureIgnoreCase))
                .Concat(allMigrations.Where(k => k.SchemaVersion < schemaVersion));

            // With schemaVersion 5, migration A at version 3, migration B at version 5 and a
            // legacy list holding "b", the output is B (name match, case ignored) then A (3 < 5).
            return codeMigrations.Select(m => new SqlScript($"{m.GetMigrationIdentifier()}", m.GetMigrationIdentifier()));
        }
    }
}
