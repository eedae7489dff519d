/*
 * Installs, detects and upgrades the Threading SQL schema. Each install or upgrade builds a fresh
 * SqlSchemaManager loaded with the .sql resources embedded in this assembly under the namespace's
 * MasterInstall, Stored Procedures and Upgrade folders, then hands the work to it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using IXVARO.Analytics.Common.Database;
using IXVARO.Analytics.Common.ResourceManagement;

namespace ZalsaRen.Analytics.EmailThreading.Sql
{
	public static class SchemaManager
	{
		private const string DEFINITION_NAMESPACE = "ZalsaRen.Analytics.EmailThreading.Sql";

		private static ISchemaManager ConstructSchemaManager()
		{
			SqlSchemaManager manager = new SqlSchemaManager(-1, "Threading");
			manager.InstallScripts.Register(
				Resources.WithExtension(Resources.InDirectory(Resources.FromThisAssembly(), DEFINITION_NAMESPACE +
				                                                                            ".MasterInstall"), "sql"));
			manager.StoredProcedures.Register(
				Resources.WithExtension(
					Resources.InDirectory(Resources.FromThisAssembly(), DEFINITION_NAMESPACE + ".Stored Procedures"),
					"sql"));
			manager.UpgradeScripts.Register(
				Resources.WithExtension(Resources.InDirectory(Resources.FromThisAssembly(), DEFINITION_NAMESPACE +
				                                                                            ".Upgrade"), "sql"));

			return manager;
		}

		public static bool SchemaExists(IDatabase database)
		{
			try
			{
				// Counts schemata named Threading. Any exception, a connection failure included,
				// also yields false, so false does not prove the schema is missing.
				return
					database.ExecuteScalar<int>(
						"SELECT COUNT(*) FROM [Information_Schema].[Schemata] WHERE [schema_name] = @schemaName",
						CommandType.Text, new SqlParameter("@schemaName", "Threading")) > 0;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static void InstallThreadingSchema(IDatabase database)
		{
			var manager = ConstructSchemaManager();
			manager.InstallSchema(database);
		}

		public static void UpgradeSchema(IDatabase db)
		{
			// Creates the VersionHistory table only when it does not exist, and seeds it with one
			// row recording version 3.
			string newerMigrationsFixTableIfNeeded = @"IF NOT EXISTS (
  SELECT * FROM information_schema.tables
  WHERE table_Schema = 'Threading'
  AND table_name = 'VersionHistory')
BEGIN
CREATE TABLE [Threading].[VersionHistory] (
  [revision] INT IDENTITY(1, 1) NOT NULL,
  [newVersion] int NOT NULL,
  [note] nvarchar(128) NOT NULL,
  [dateApplied] DATETIME NOT NULL
);
INSERT INTO [Threading].[VersionHistory] 
  ([newVersion], [note], [dateApplied]) 
  VALUES (3, 'InstallNewHistoryTable', GETDATE() );
END";
			// Runs before the manager's upgrade, so the table and its seed row are in place when
			// the registered upgrade scripts are applied.
			db.ExecuteNonQuery(newerMigrationsFixTableIfNeeded, CommandType.Text);

			var manager = ConstructSchemaManager();
			manager.UpgradeSchema(db);
		}
	}
}
