namespace IXVARO.SchemaManager
{
    public abstract class CodeMigration
    {
        protected CodeMigration(string name, int schemaVersion)
        {
            Name = name;
            SchemaVersion = schemaVersion;
        }

        /// <summary>
        ///     Name of the migration
        /// </summary>
        public string Name { get; }

        /// <summary>
        ///     Version of database schema that will be created after this migration runs
        /// </summary>
        public int SchemaVersion { get; }

        /// <summary>
        ///     Defines the operation of the migration:
        ///     <para>This is usually where data should be migrated. But, depending on how the code executes, it can really do anything. </para>
        /// </summary>
        public abstract void Execute();

        /// <summary>
        /// Builds a DbUp-style name that ResourceParser can read: version zero, script version
        /// padded to three digits, then "_999_" and the name. Example: version 26, name "Fix" gives
        /// "_00._00._00.026_999_Fix".
        /// </summary>
        internal string GetMigrationIdentifier()
        {
            return $"_00._00._00.{SchemaVersion:D3}_999_{Name}";
        }
    }
}
