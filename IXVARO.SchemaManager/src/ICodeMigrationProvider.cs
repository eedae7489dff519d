/*
 * Supplies the code migrations that are wrapped into script collections.
 */
using System.Collections.Generic;

namespace IXVARO.SchemaManager
{
    public interface ICodeMigrationProvider
    {
        IEnumerable<CodeMigration> GetCodeMigrations();
    }
}
