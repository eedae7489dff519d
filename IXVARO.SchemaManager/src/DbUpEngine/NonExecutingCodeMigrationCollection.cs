/*
 * Exposes each code migration from the provider as a DbUp script whose name and contents are both
 * its migration identifier, so journaling such a script records only that identifier.
 */
using DbUp.Engine;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.SchemaManager.DbUpEngine;

internal class NonExecutingCodeMigrationCollection : ScriptCollection
{
    private readonly ICodeMigrationProvider codeMigrationProvider;

    public NonExecutingCodeMigrationCollection(ICodeMigrationProvider codeMigrationProvider)
    {
        this.codeMigrationProvider = codeMigrationProvider;
    }

    public override IEnumerable<SqlScript> GetScripts()
    {
        return codeMigrationProvider.GetCodeMigrations().Select(migration => migration.GetMigrationIdentifier())
            .Select(s => new SqlScript(s, s));
    }
}
