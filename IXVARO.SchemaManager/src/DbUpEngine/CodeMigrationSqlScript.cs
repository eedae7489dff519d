/*
 * Presents a code migration as a script named by its migration identifier; the first read of its
 * contents runs the migration once for this instance and yields empty text, so the script carries
 * no SQL.
 */
using DbUp.Engine;
using System;

namespace IXVARO.SchemaManager.DbUpEngine
{
    internal class CodeMigrationSqlScript : SqlScript
    {
        private readonly CodeMigration migration;
        private readonly Lazy<string> contentProvider;

        public CodeMigrationSqlScript(CodeMigration migration)
            : base(migration.GetMigrationIdentifier(), null)
        {
            this.migration = migration;
            contentProvider = new Lazy<string>(GetContent);
        }

        public override string Contents => contentProvider.Value;

        private string GetContent()
        {
            migration.Execute();

            return string.Empty;
        }
    }
}
