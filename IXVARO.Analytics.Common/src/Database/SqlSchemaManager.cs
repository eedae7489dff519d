/*
 * Installs and upgrades a versioned database schema from named SQL scripts. Callers fill the three
 * script collections, then call InstallSchema on a fresh database or UpgradeSchema on an existing
 * one. A VersionHistory table in the chosen schema logs each applied version, and GetSchemaVersion
 * reads its maximum. Each call runs all its scripts in one transaction, with every script split
 * into batches at GO lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace IXVARO.Analytics.Common.Database
{
    public class SqlSchemaManager : ISchemaManager
    {
        private readonly int _currentSchemaVersion;
        private readonly string _schemaName;
        private readonly ScriptCollection _installScripts = new ScriptCollection();
        private readonly ScriptCollection _storedProcedures = new StoredProcedureCollection();
        private readonly ScriptCollection _upgradeScripts = new ScriptCollection();
        /// <summary>
        /// Multiline lets ^ and $ match at each line, so a GO line anywhere in a script, in any
        /// letter case, separates batches.
        /// </summary>
        private readonly Regex _scriptBatchSeparator = new Regex(@"^\s*GO\s*$", RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase);

        /// <summary>
        /// A negative version, which is the default, makes CurrentSchemaVersion derive the version
        /// from the upgrade script names.
        /// </summary>
        public SqlSchemaManager(int currentSchemaVersion = -1, string schemaName = "dbo")
        {
            _currentSchemaVersion = currentSchemaVersion;
            _schemaName = schemaName;
        }

        public int CurrentSchemaVersion
        {
            get {
                // The value is computed on every read, so adding upgrade scripts later changes it;
                // scripts for versions 1, 2 and 5 give 5, and no scripts give 0.
                return (_currentSchemaVersion < 0)
                    ? (_upgradeScripts.Count() == 0)
                        ? 0
                        : _upgradeScripts.Select(s => GetScriptVersion(s.Name)).Max()
                    : _currentSchemaVersion;
            }
        }

        public ScriptCollection InstallScripts
        {
            get {
                return _installScripts;
            }
        }

        public ScriptCollection StoredProcedures
        {
            get {
                return _storedProcedures;
            }
        }

        public ScriptCollection UpgradeScripts
        {
            get {
                return _upgradeScripts;
            }
        }

        public bool IsSchemaInstalled(IDatabase database)
        {
            // Checks only that a VersionHistory table exists in the schema, and InstallSchema
            // creates that table after all other scripts.
            var count = database.ExecuteScalar(@"select count(*) from [Information_Schema].[Tables] where [table_schema] = @schemaName and [table_name] = 'VersionHistory'",
                r => r.GetInt32(0),
                CommandType.Text,
                new SqlParameter("@schemaName", _schemaName));
            return count > 0;
        }

        public void InstallSchema(IDatabase database)
        {
            IOrderedEnumerable<SqlScript> orderedScripts = _installScripts.OrderBy(x => x.Name);
            // The order matters: create the schema if it is absent, run the install scripts sorted
            // by name, then the stored procedures in collection order, and finally create
            // VersionHistory and record CurrentSchemaVersion.
            IEnumerable<string> scripts = new[] { GenerateSchemaCreationScript() }.Concat(orderedScripts).Concat(_storedProcedures).Concat(GenerateVersionTableCreationScripts()).Select(x => x.Sql);
            ExecuteScripts(database, scripts);
        }

        public int UpgradeSchema(IDatabase database)
        {
            // A -1 from a missing or unreadable version table counts as older than any version, so
            // every upgrade script runs.
            var installedVersion = GetSchemaVersion(database);
            if (installedVersion == CurrentSchemaVersion) {
                return 0;
            }
            if (installedVersion > CurrentSchemaVersion) {
                throw new InvalidOperationException("Schema installed in database is more recent than supported schema");
            }

            // Only scripts newer than the installed version run, sorted by name as text, so the
            // version numbers in the names must have equal width. From version 2 with scripts 1 to
            // 4, scripts 3 and 4 run.
            IEnumerable<string> scripts = _upgradeScripts
                .Where(s => GetScriptVersion(s.Name) > installedVersion)
                .OrderBy(s => s.Name)
                .Select(s => s.Sql);

            // Always re-build the stored procedures.
            scripts = scripts.Concat(_storedProcedures.Select(x => x.Sql));

            // The log row comes last, inside the same transaction, so the new version is recorded
            // only together with the scripts that reach it.
            scripts = scripts.Concat(GenerateUpgradeLog(installedVersion));


            // Materializes the sequence so that execution and the returned count see the same
            // scripts: the upgrade scripts, the stored procedures and one log row.
            scripts = scripts.ToList();
            ExecuteScripts(database, scripts);
            return scripts.Count();
        }

        /// <summary>
        /// Takes the last dot-separated part other than sql and reads its text before the first
        /// underscore: Upgrade.0003_AddIndex.sql gives 0003_addindex, then 0003, then 3; a
        /// non-numeric part makes Int32.Parse throw.
        /// </summary>
        private static int GetScriptVersion(string name)
        {
            name =
                name.ToLower()
                    .Split('.')
                    .Last(x => x != "sql")
                    .Split('_')[0];
            return Int32.Parse(name);
        }

        private void ExecuteScripts(IDatabase database, IEnumerable<string> scripts)
        {
            using (var connection = database.CreateConnection()) {
                // All scripts share one transaction, so any failure rolls back every earlier
                // script and the exception is rethrown to the caller.
                using (var transaction = connection.BeginTransaction()) {
                    try {
                        foreach (var script in scripts) {
                            ExecuteScript(connection, transaction, script);
                        }
                        transaction.Commit();
                    } catch (Exception) {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        private void ExecuteScript(SqlConnection connection, SqlTransaction transaction, string script)
        {
            // Pieces that the split leaves blank, such as the text around a GO line at the start
            // or end of a script, are skipped.
            foreach (var cmdText in _scriptBatchSeparator.Split(script)) {
                if (String.IsNullOrWhiteSpace(cmdText)) {
                    continue;
                }
                SqlDatabase.ExecuteNonQuery(connection, transaction, cmdText, CommandType.Text);
            }
        }

        private SqlScript GenerateSchemaCreationScript()
        {
            // The schema is created through sp_executesql because CREATE SCHEMA must be the only
            // statement in its batch, which rules out placing it inside the IF directly.
            return new SqlScript(
                "CreateSchema",
                "IF SCHEMA_ID('" + _schemaName + "') IS NULL EXEC sp_executesql N'CREATE SCHEMA " +
                _schemaName + "';");
        }

        private IEnumerable<SqlScript> GenerateVersionTableCreationScripts()
        {
            yield return new SqlScript("CreateVersionTable",
                @"CREATE TABLE [" + _schemaName + @"].[VersionHistory] ( " +
                " [revision] INT IDENTITY(1, 1) NOT NULL, " +
                " [newVersion] int NOT NULL, " +
                " [note] nvarchar(128) NOT NULL, " +
                " [dateApplied] DATETIME NOT NULL);");

            yield return new SqlScript("RecordInstalledVersion",
                "INSERT INTO [" + _schemaName + "].[VersionHistory] " +
                "  ([newVersion], [note], [dateApplied])   VALUES (" + this.CurrentSchemaVersion.ToString() + ", 'DatabaseCreation', GETDATE() );");
        }

        private IEnumerable<string> GenerateUpgradeLog(int installedVersion)
        {
            yield return
               "INSERT INTO [" + _schemaName + "].[VersionHistory] " +
               "  ([newVersion], [note], [dateApplied])   VALUES (" + this.CurrentSchemaVersion.ToString() + ", 'Upgraded from v." + installedVersion.ToString() + "', GETDATE());";
        }

        public int GetSchemaVersion(IDatabase database)
        {
            // The VersionHistory table may not exist, but we need this info to construct the SQL scripts that install and upgrade it...
            // So we build the SQL here.
            var findVersionQuery =
                @"SELECT MAX(newVersion) FROM [" + _schemaName + "].VersionHistory";

            // Any SqlException maps to -1, which UpgradeSchema treats as older than every version.
            try {
                return database.ExecuteScalar(findVersionQuery, r => r.GetInt32(0), CommandType.Text);
            } catch (SqlException) {
                return -1;
            }
        }
    }
}
