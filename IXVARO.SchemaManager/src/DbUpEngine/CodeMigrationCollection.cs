/*
 * Exposes code migrations as scripts by wrapping each in a CodeMigrationSqlScript; every
 * GetScripts call builds new wrappers, so whether a migration has run is tracked per wrapper, not
 * per migration.
 */
using DbUp.Engine;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.SchemaManager.DbUpEngine
{
    internal class CodeMigrationCollection : ScriptCollection
    {
        private readonly ICodeMigrationProvider codeMigrationProvider;

        public CodeMigrationCollection(ICodeMigrationProvider codeMigrationProvider)
            : base()
        {
            this.codeMigrationProvider = codeMigrationProvider;
        }

        public override IEnumerable<SqlScript> GetScripts()
        {
            return codeMigrationProvider.GetCodeMigrations()
                .Select(migration => new CodeMigrationSqlScript(migration));
        }
    }
}
