/*
 * Legacy project facade over an IPolarisProject, which a shared static factory built on
 * PolarisSchemaManager creates for a given database. Thresholds, settings, work-unit totals,
 * export results, indexing and ingestion are forwarded to that project. Per-batch counts, document
 * and export-stat listings, and export deletion run their own SQL against the database, each
 * method on a fresh connection. Creating a project builds a connection string, creates the
 * database, installs the project through the factory and then opens an instance once. The listing
 * methods are lazy iterators that keep their connection and reader open until enumeration ends or
 * is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using IXVARO.Analytics.Common.Database;
using IXVARO.Analytics.Common.ExtensionMethods;
using ZalsaRen.Analytics.NearDuplicate.Grouping;
using ZalsaRen.Analytics.NearDuplicate.Project.Database;
using System.Linq;

namespace ZalsaRen.Analytics.NearDuplicate
{
    #pragma warning disable
    /// <summary>
    /// Represents an Polaris archive on a Microsoft SQL Server database.
    /// </summary>
    /// <remarks>
    /// All actions that are needed to read/write to an
    /// Polaris archive are implemented here.
    /// </remarks>
    [Obsolete("Use IProject/SqlProject instead")]
    public sealed class SqlServerProject : ILegacyPolarisProject
    {
        /// <summary>
        /// Shared by every instance and by the static creation methods, so all of them use the same
        /// schema manager.
        /// </summary>
        static readonly SqlProjectFactory _sqlProjectFactory = new SqlProjectFactory(new PolarisSchemaManager());
        readonly IPolarisProject _project;
        readonly IDatabase _database;

        string _projectName;

        /// <summary>
        /// Each setter passes only its own value to SetThresholds, with null in the other two
        /// positions.
        /// </summary>
        public byte ClusterThreshold { get { return _project.ClusterThreshold; } set { _project.SetThresholds(value, null, null); } }
        public byte FamilyThreshold { get { return _project.FamilyThreshold; } set { _project.SetThresholds(null, value, null); } }
        public int FastComparisonSizeThreshold { get { return _project.MaximumSizeForPreciseComparison; } set { _project.SetThresholds(null, null, value); } }
        public HashType HashMethod { get { return _project.HashMethod; } }
        /// <summary>
        /// Cached after the first read; the constructor already loads it, so the getter queries
        /// again only while the stored value is null. The setter writes the setting only when the
        /// value changes.
        /// </summary>
        internal string Name { get { return _projectName ?? (_projectName = GetSetting("ProjectName")); } set { if (_projectName != value) { _projectName = value; SetSetting("ProjectName", _projectName); } } }
        public bool NeedsReindex { get { return _project.NeedsReindex; } }

        private SqlServerProject(IDatabase database)
        {
            if (database == null) {
                throw new ArgumentNullException("database");
            }
            // _project must exist before GetSetting runs, because settings are read through the
            // project's repository.
            _database = database;
            _project = _sqlProjectFactory.Create(database);
            _projectName = GetSetting("ProjectName");
        }

        public static SqlServerProject GetProject(string connectionString)
        {
            return GetProject(new SqlDatabase(connectionString));
        }
        public static SqlServerProject GetProject(IDatabase database)
        {
            return new SqlServerProject(database);
        }
        /// <summary>
        /// Integrated-security string for the current Windows account, with PersistSecurityInfo
        /// also set.
        /// </summary>
        internal static string BuildConnectionString(string serverName, string databaseName)
        {
            return new SqlConnectionStringBuilder {
                DataSource = serverName,
                InitialCatalog = databaseName,
                IntegratedSecurity = true,
                PersistSecurityInfo = true
            }.ToString();
        }
        /// <summary>
        /// Uses the given user name and password instead of Windows authentication;
        /// ConnectionString and ToString give the same text for this builder.
        /// </summary>
        internal static string BuildConnectionString(string serverName, string databaseName, string username, string password)
        {
            return new SqlConnectionStringBuilder {
                DataSource = serverName,
                InitialCatalog = databaseName,
                UserID = username,
                Password = password
            }.ConnectionString;
        }
        /// <summary>
        /// Returns the connection string so the caller can open the new project later with
        /// GetProject.
        /// </summary>
        public static string CreateProject(string serverName, string databaseName, byte clusterThreshold, byte familyThreshold, HashType hashType, int fastComparisonThreshold)
        {
            var connectionString = BuildConnectionString(serverName, databaseName);
            _createProject(connectionString, databaseName, clusterThreshold, familyThreshold, hashType, fastComparisonThreshold);
            return connectionString;
        }
        public static string CreateProject(string serverName, string databaseName, string userName, string password, byte clusterThreshold, byte familyThreshold, HashType hashType, int fastComparisonThreshold)
        {
            var connectionString = BuildConnectionString(serverName, databaseName, userName, password);
            _createProject(connectionString, databaseName, clusterThreshold, familyThreshold, hashType, fastComparisonThreshold);
            return connectionString;
        }
        private static void _createProject(string connectionString, string databaseName, byte clusterThreshold, byte familyThreshold, HashType hashType, int fastComparisonThreshold)
        {
            // Order matters: the database must exist before the factory installs into it, and the
            // install must finish before the instance below reads the ProjectName setting.
            SqlDatabase.Create(connectionString, databaseName);
            var database = new SqlDatabase(connectionString);
            _sqlProjectFactory.InstallPolarisProject(database, clusterThreshold, familyThreshold, hashType, fastComparisonThreshold);

            // Touch database (we don't want lazy initialization to interfere)
            new SqlServerProject(database);
        }
        /// <summary>
        /// Each access starts a new query when enumerated; results are not cached.
        /// </summary>
        public IEnumerable<Document> Documents { get { return GetDocuments(); } }
        public IEnumerable<ExportStat> ExportStats { get { return GetExportStats(null); } }

        /// <summary>
        /// Requires the project's settings repository to be the concrete SettingsRepository, since
        /// the cast throws otherwise.
        /// </summary>
        public string GetSetting(string settingName)
        {
            return ((Project.Database.SettingsRepository)_project.SettingsRepository).GetSetting(settingName);
        }
        public void SetSetting(string settingName, string settingValue)
        {
            ((Project.Database.SettingsRepository)_project.SettingsRepository).SetSetting(settingName, settingValue);
        }
        internal IEnumerable<Document> GetDocuments()
        {
            // The connection is opened only when enumeration starts, because the iterator body is
            // deferred.
            using (SqlConnection connection = _database.CreateConnection()) {
                using (SqlCommand command = connection.CreateCommand()) {
                    command.CommandText = "SELECT [ID], [DocID], [Batch], [HashID], [NumBytes], [SourceTimeStamp] FROM [Polaris].[Documents];";
                    using (SqlDataReader reader = command.ExecuteReader()) {
                        while (reader.Read()) {
                            // Column positions follow the select list above; SourceTimeStamp may
                            // be null.
                            int id = reader.GetInt32(0);
                            string docId = reader.GetString(1);
                            int batch = reader.GetInt32(2);
                            int hashId = reader.GetInt32(3);
                            int numBytes = reader.GetInt32(4);
                            var sourceTimestamp = reader.GetDateTimeNullable(5);
                            yield return new Document(id, docId, hashId, numBytes, sourceTimestamp);
                        }
                    }
                }
            }
        }
        public int CountWorkUnits()
        {
            // Delegates to the project, whereas the per-batch counters below query the database
            // directly.
            return _project.CountWorkUnits();

        }
        public int CountCompletedWorkUnits()
        {
            return _project.CountCompletedWorkUnits();
        }
        public int CountWorkUnitsForBatch(int id)
        {
            using (var con = _database.CreateConnection())
            using (var cmd = con.CreateCommand()) {
                // A work unit is counted toward the batch of its Set1 doc set only.
                cmd.CommandText = "select count(*) from Polaris.WorkUnits " +
                    "  join Polaris.DocSets on DocSets.ID = WorkUnits.Set1 " +
                    "  where DocSets.BatchId = @batchid;";
                cmd.Parameters.AddWithValue("@batchid", id);
                // Unlike the other counters, SQL errors here surface as PolarisException, with the
                // original as the inner exception.
                try {
                    return (int)cmd.ExecuteScalar();

                } catch (SqlException ex) {
                    throw new PolarisException("Database communication error", ex);
                }
            }
        }
        public int CountCompletedWorkUnitsForBatch(int id)
        {
            using (var con = _database.CreateConnection())
            using (var cmd = con.CreateCommand()) {
                cmd.CommandText = "select count(*) from Polaris.WorkUnits " +
                    "  join Polaris.DocSets on DocSets.ID = WorkUnits.Set1 " +
                    "  where DocSets.BatchId = @batchid and WorkUnits.Status = 2;";
                cmd.Parameters.AddWithValue("@batchid", id);
                return (int)cmd.ExecuteScalar();
            }
        }
        public int CountDocumentsForBatch(int id)
        {
            using (var con = _database.CreateConnection())
            using (var cmd = con.CreateCommand()) {
                cmd.CommandText = "select count(*) from [Polaris].[Documents] where [Batch] = @batchid;";
                cmd.Parameters.AddWithValue("@batchid", id);
                return (int)cmd.ExecuteScalar();
            }
        }
        public long GetTextSizeForBatch(int id)
        {
            using (var con = _database.CreateConnection())
            using (var cmd = con.CreateCommand()) {
                // Casting to bigint keeps the sum from overflowing int: three documents of
                // 1,000,000,000 bytes sum to 3,000,000,000, above Int32.MaxValue of 2,147,483,647.
                cmd.CommandText = "select sum(cast([numbytes] as bigint)) from [Polaris].[Documents] where [Batch] = @batchid;";
                cmd.Parameters.AddWithValue("@batchid", id);
                object textSize = cmd.ExecuteScalar(); // Null if no documents in the batch.
                return textSize == DBNull.Value ? 0 : (long)textSize;
            }
        }
        public ExportStat GetExportStat(int id)
        {
            // Invariant culture keeps the id free of culture-specific formatting; SingleOrDefault
            // returns null when no stat has this id and throws if more than one matches.
            var filter = String.Format(CultureInfo.InvariantCulture, "where [id] = {0}", id);
            return GetExportStats(filter).SingleOrDefault();
        }

        internal IEnumerable<ExportStat> GetExportStats(string filter)
        {
            using (SqlConnection connection = _database.CreateConnection()) {
                using (SqlCommand command = connection.CreateCommand()) {
                    // A non-empty filter is appended as raw SQL text after the table name, so it
                    // must be a complete clause such as the one GetExportStat builds.
                    if (String.IsNullOrEmpty(filter)) {
                        command.CommandText = "SELECT [ID], [Name], [ClusterThreshold], [FamilyThreshold], [CreationDate], [BasedOn] FROM [Polaris].[ExportStats];";
                    } else {
                        command.CommandText = String.Format(CultureInfo.InvariantCulture, "SELECT [ID], [Name], [ClusterThreshold], [FamilyThreshold], [CreationDate], [BasedOn] FROM [Polaris].[ExportStats] {0};", filter);
                    }
                    using (SqlDataReader reader = command.ExecuteReader()) {
                        while (reader.Read()) {
                            // Columns are read by position, so the select list order must match
                            // these indexes.
                            int id = reader.GetInt32(0);
                            string name = reader.GetString(1);
                            byte clusterThreshold = reader.GetByte(2);
                            byte familyThreshold = reader.GetByte(3);
                            DateTime creationDate = reader.GetDateTime(4);

                            // BasedOn may be null, in which case comparedTo is null.
                            int? comparedTo = reader.GetInt32Nullable(5);
                            yield return new ExportStat(id, name, clusterThreshold, familyThreshold, creationDate, comparedTo);
                        }
                    }
                }
            }
        }
        public IEnumerable<string> GetExportResultNamesForBatch(int batchId)
        {
            using (var connection = _database.CreateConnection()) {
                using (var command = connection.CreateCommand()) {
                    command.CommandText = "select distinct [Name] from [Polaris].[ExportStats] " +
                        " inner join [Polaris].[ExportResults] " +
                        "  on [Polaris].[ExportStats].[ID] = [Polaris].[ExportResults].[ExportID] " +
                        " where [Polaris].[ExportResults].[DocID] in " +
                        "  (select [HashID] from [Polaris].[Documents] where [Batch] = @batch);";
                    command.Parameters.AddWithValue("@batch", batchId);
                    using (SqlDataReader reader = command.ExecuteReader()) {
                        while (reader.Read()) {
                            yield return reader.GetString(0);
                        }
                    }
                }
            }
        }
        public IEnumerable<KeyValuePair<string, ExportResult>> GetExportResultsByDocId(int exportId)
        {
            return _project.GetExportResultsByDocId(exportId);
        }
        public int CountExportResultsForStat(int id)
        {
            using (var con = _database.CreateConnection())
            using (var cmd = con.CreateCommand()) {
                cmd.CommandText = "select count(*) from [Polaris].[ExportResults] where [ExportID] = @id;";
                cmd.Parameters.AddWithValue("@id", id);
                return (int)cmd.ExecuteScalar();
            }
        }
        public int CountHashes()
        {
            using (var con = _database.CreateConnection())
            using (var cmd = con.CreateCommand()) {
                cmd.CommandText = "select count(*) from [Polaris].[Hashes] where [id] > 0;";
                return (int)cmd.ExecuteScalar();
            }
        }
        public GroupingEngine CreateGroupingEngine(byte clusterThreshold, byte familyThreshold, string exportName, int? basedOn = null)
        {
            // Gets a project from the shared factory instead of reusing _project, and hands its
            // grouping repository to the engine.
            var project = _sqlProjectFactory.Create(_database);
            return new GroupingEngine(project.GroupingRepository, clusterThreshold, familyThreshold, exportName, basedOn);
        }
        public IIndexEngine CreateIndexEngine(IndexEngineType desiredType)
        {
            // desiredType is applied only when the project is a SqlProject; otherwise it has no
            // effect here.
            var project = _project as SqlProject;
            if (project != null) {
                project.IndexEngineType = desiredType;
            }
            return _project.CreateIndexEngine();
        }
        public IIngester CreateIngester()
        {
            // Framework.License must be initialized before this call; an expired license blocks
            // ingestion with PolarisLicenseException.
            if (Framework.License.IsExpired) {
                throw new PolarisLicenseException("Could not create ingester: Valid license not found.");
            }
            return new Ingester(_project.IngestionRepository, HashMethod, 10000000, 2500);
        }
        public void ResetIndexing()
        {
            _project.ResetIndexing();
        }
        public void Delete(ExportStat stat)
        {
            // stat must be non-null; only its Id is used.
            if (stat == null) {
                throw new ArgumentNullException("stat");
            }
            using (SqlConnection connection = _database.CreateConnection()) {
                // Results are deleted before the stat row so no result is left referring to a
                // deleted stat; each delete commits in its own transaction on the shared
                // connection.
                DeleteExportResultsForStat(stat.Id, connection);
                DeleteExportStat(stat.Id, connection);
            }
        }
        private static void DeleteExportResultsForStat(int statId, SqlConnection connection)
        {
            // The commit follows the command; if the delete throws, disposing the uncommitted
            // transaction rolls it back.
            using (SqlTransaction transaction = connection.BeginTransaction()) {
                using (SqlCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "delete from [polaris].[exportresults] where [exportid] = @exportid;";
                    command.Parameters.AddWithValue("@exportid", statId);
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }
            }
        }
        /// <summary>
        /// Mirrors DeleteExportResultsForStat on the stats table, matching the stat's own id.
        /// </summary>
        private static void DeleteExportStat(int statId, SqlConnection connection)
        {
            using (SqlTransaction transaction = connection.BeginTransaction()) {
                using (SqlCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "delete from [polaris].[exportstats] where [id] = @exportid;";
                    command.Parameters.AddWithValue("@exportid", statId);
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }
            }
        }
        public int GetMaxFamilyIdForResultSet(int id)
        {
            using (var con = _database.CreateConnection())
            using (var cmd = con.CreateCommand()) {
                // The highest familySort among the result set's rows is returned as the maximum
                // family id.
                cmd.CommandText = "select max([familySort]) from [Polaris].[ExportResults] where [ExportId] = @exportId";
                cmd.Parameters.AddWithValue("@exportId", id);
                object maxId = cmd.ExecuteScalar(); // Null when the result set has no rows.
                return maxId == DBNull.Value ? 0 : (int)maxId;
            }
        }
    }
    #pragma warning restore
}
