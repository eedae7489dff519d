/*
 * Schema manager that wraps a SqlSchemaManager loaded with embedded install, stored-procedure and
 * upgrade scripts. UpgradeSchema first runs the XML-defined upgrade steps from the embedded
 * statement collection until the database reaches the collection's SchemaVersion. It then lets the
 * wrapped manager run its own upgrades and returns the combined step count. The remaining
 * ISchemaManager members delegate to the wrapped manager, except GetSchemaVersion, which reads the
 * version table directly.
 */
using IXVARO.Analytics.Common.Database;
using IXVARO.Analytics.Common.ExtensionMethods;
using IXVARO.Analytics.Common.ResourceManagement;
using System;
using System.Reflection;
using System.IO;
using System.Data.SqlClient;
using System.Diagnostics;
namespace ZalsaRen.Analytics.NearDuplicate
{
    public class PolarisSchemaManager : ISchemaManager
    {
        readonly ISchemaManager _base;
        readonly SqlStatementCollection _sqlStatements;

        public PolarisSchemaManager()
        {
            _base = ConstructSchemaManager();
            _sqlStatements = GetSqlStatements();
        }

        internal static SqlStatementCollection GetSqlStatements()
        {
            // The statement file must be embedded under this exact name; a missing resource gives
            // a null stream, which the StreamReader constructor rejects.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ZalsaRen.Analytics.NearDuplicate.Project.Database.DefaultStatements.xml"))
            using (var reader = new StreamReader(stream)) {
                return SqlStatementCollection.ReadXml(reader.ReadToEnd());
            }
        }

        private static ISchemaManager ConstructSchemaManager()
        {
            var manager = new SqlSchemaManager(-1, "Polaris");
            // The three registrations differ only in the resource folder; each filters this
            // assembly's resources by folder and by the sql extension.
            manager.InstallScripts.Register(Resources.WithExtension(Resources.InDirectory(Resources.FromThisAssembly(), "ZalsaRen.Analytics.NearDuplicate.Sql.MasterInstall"), "sql"));
            manager.StoredProcedures.Register(Resources.WithExtension(Resources.InDirectory(Resources.FromThisAssembly(), "ZalsaRen.Analytics.NearDuplicate.Sql.Stored Procedures"), "sql"));
            manager.UpgradeScripts.Register(Resources.WithExtension(Resources.InDirectory(Resources.FromThisAssembly(), "ZalsaRen.Analytics.NearDuplicate.Sql.Upgrade"), "sql"));
            return manager;
        }

        public int CurrentSchemaVersion { get { return _base.CurrentSchemaVersion; } }
        public ScriptCollection InstallScripts { get { return _base.InstallScripts; } }
        public ScriptCollection StoredProcedures { get { return _base.StoredProcedures; } }
        public ScriptCollection UpgradeScripts { get { return _base.UpgradeScripts; } }
        public int UpgradeSchema(IDatabase database)
        {
            // The XML steps run before the wrapped upgrade, so the wrapped manager starts from the
            // version they leave behind.
            return  UpgradeToVersion5(database) + _base.UpgradeSchema(database);
        }
        int ISchemaManager.GetSchemaVersion(IDatabase database)
        {
            return GetSchemaVersion(database);
        }
        private int UpgradeToVersion5(IDatabase database)
        {
            var targetVersion = _sqlStatements.SchemaVersion;
            int version;
            int steps = 0;
            // The version is re-read after each script, so each script must record a higher
            // version or the same script runs again. Example: at version 2 with target 5, the loop
            // runs v2-v3, v3-v4 and v4-v5 and returns 3; a version with no case, such as 0, stops
            // the loop with no step.
            while ((version = GetSchemaVersion(database)) < targetVersion) {
                string scriptName;
                switch (version) {
                    case 4:
                        scriptName = "v4-v5-Upgrade";
                        break;
                    case 3:
                        scriptName = "v3-v4-Upgrade";
                        break;
                    case 2:
                        scriptName = "v2-v3-Upgrade";
                        break;
                    default:
                        scriptName = null;
                        break;
                }
                if (!String.IsNullOrEmpty(scriptName)) {
                    ExecuteScript(database, scriptName);
                    steps++;
                } else {
                    break;
                }
            }
            return steps;
        }
        public int GetSchemaVersion(IDatabase database)
        {
            using (var dbConn = database.CreateConnection())
            using (var dbComm = dbConn.CreateCommand()) {
                // A missing VersionHistory table means no schema, reported as version 0.
                dbComm.CommandText = "SELECT COUNT(*) FROM [information_schema].[tables] WHERE [table_name] = 'VersionHistory';";
                if ((int)dbComm.ExecuteScalar() == 0) { return 0; }
                dbComm.CommandText = "SELECT MAX([NewVersion]) FROM [Polaris].[VersionHistory];";
                return (int)dbComm.ExecuteScalar();
            }
        }
        internal void ExecuteScript(IDatabase database, string scriptName)
        {
            using (var dbConn = database.CreateConnection()) {
                // All statements of the script share one transaction, so a failing statement
                // leaves nothing committed.
                using (var dbTran = dbConn.BeginTransaction()) {
                    ExecuteStatements(dbConn, dbTran, Target.SqlServer, scriptName);
                    dbTran.Commit();
                }
            }
        }
        internal void ExecuteStatements(SqlConnection connection, SqlTransaction transaction, Target targetType, string statementType)
        {
            foreach (var s in _sqlStatements) {
                if (s.Type == statementType) {
                    var sql = s.GetCommand(targetType);
                    // Statements with no command for the target or for Default are skipped.
                    if (!String.IsNullOrEmpty(sql)) {
                        Trace.WriteLine(String.Format("Executing SQL statement {0}", s.Name));
                        using (var dbComm = connection.CreateCommand()) {
                            // SqlClient requires every command on a connection with an open
                            // transaction to be enlisted in it.
                            dbComm.Transaction = transaction;
                            // 1800 seconds, that is 30 minutes per statement.
                            dbComm.CommandTimeout = 1800;
                            dbComm.CommandText = sql;
                            dbComm.ExecuteNonQuery();
                        }
                    }
                }
            }
        }
        internal void InstallSchema(string connectionString)
        {
            InstallSchema(new SqlDatabase(connectionString));
        }
		public bool IsSchemaInstalled(IDatabase database)
		{
            return _base.IsSchemaInstalled(database);
		}
		public void InstallSchema(IDatabase database)
		{
            _base.InstallSchema(database);
		}
    }
}
