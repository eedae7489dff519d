/*
 * Reconciles document GUIDs between an EDA case database and the legacy case linked through its
 * latest IxvaroDirect export. Migrate finds the legacy database from the export's case ini file
 * and then takes one of two paths. When both databases are on the same server, one batch with
 * three-part names copies GUIDs in both directions. Otherwise it keeps a connection open to each
 * server, bulk-copies rows from each side into a temp table on the other, and runs join updates
 * against it. In both paths legacy GUIDs take precedence, and EDA GUIDs fill only legacy rows that
 * lack one.
 */
using System;
using System.Data.Common;
using System.IO;
using IXVARO.Eda.Data;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Exports;
using IXVARO.IxvaroInterop;
using IXVARO.IxvaroInterop.Configuration;
using Microsoft.Data.SqlClient;


namespace IXVARO.Eda.Migration
{


    public class GuidDataMigrator: DataManagerBase
    {
        /// <summary>
        /// The first statement repairs 35-character values by putting a hyphen after character 23:
        /// 23 characters, then '-', then the last 12 gives the 36-character form that the CAST to
        /// uniqueidentifier expects.
        /// </summary>
        private readonly string _ixvaroGuidsReadSql = @"
                        -- Make sure IXVARO GUID format is correct if the user didn't open/migrate the IXVARO case yet.
                        ;UPDATE [tblDoc] SET [_GUID] = LEFT([_GUID], 23) + '-' +  RIGHT([_GUID], 12)
                        WHERE LEN([_GUID]) = 35

                        ;SELECT [EdaID], CAST([_GUID] AS uniqueidentifier) AS [GUID] 
                        FROM [tblDoc] 
                        WHERE [_GUID] IS NOT NULL AND [EdaID] > 0;
                    ";

        /// <summary>
        /// Overwrites tblDoc._GUID for each EdaID in the legacy-side temp table, which holds only
        /// EDA items that received no legacy GUID.
        /// </summary>
        private readonly string _ixvaroGuidsUpdateSql = @"
                        ;UPDATE doc
                        SET doc.[_GUID] = tt.[GUID]
                        FROM [dbo].[tblDoc] doc 
                        JOIN #TempGuidLookup tt ON tt.EdaID = doc.EdaID;
                    ";

        /// <summary>
        /// Runs after the EDA temp table was filled from the legacy side, so NOT EXISTS keeps only
        /// items with no legacy GUID; if that read returned no rows, every item is sent.
        /// </summary>
        private readonly string _edaGuidsReadSql = @"
                        ;SELECT [Id] AS [EdaID], [GUID] 
                        FROM [dbo].[InventoryItems] ii
                        WHERE NOT EXISTS (SELECT 1 FROM #TempGuidLookup tt WHERE tt.EdaID = ii.Id);
                    ";

        /// <summary>
        /// Applies legacy GUIDs to InventoryItems and to DeletedDocuments, matching the latter by
        /// InventoryId.
        /// </summary>
        private readonly string _edaGuidsUpdateSql = @"
                        ;UPDATE ii
                        SET ii.[GUID] = tt.[GUID]
                        FROM [dbo].[InventoryItems] ii
                        JOIN #TempGuidLookup tt ON tt.EdaID = ii.Id;

                        ;UPDATE dd
                        SET dd.[GUID] = tt.[GUID]
                        FROM [dbo].[DeletedDocuments] dd
                        JOIN #TempGuidLookup tt ON tt.EdaID = dd.InventoryId;
                    ";

        /// <summary>
        /// Must match the name written in the SQL strings, because SqlBulkCopy targets the table by
        /// this name.
        /// </summary>
        private const string TempGuidTable = "#TempGuidLookup";

        /// <summary>
        /// SqlBulkCopy without column mappings maps by ordinal, so the EdaID, GUID order here must
        /// match both read queries. The primary key rejects a duplicate EdaID during a copy.
        /// </summary>
        private readonly string _tempGuidTableCreateSql = @"
                    ;CREATE TABLE [#TempGuidLookup]
                    (
                        [EdaID] INT NOT NULL,
                        [GUID] uniqueidentifier NOT NULL,
                        PRIMARY KEY CLUSTERED([EdaID] ASC)
                    );
                ";

        /// <summary>
        /// Placed before the create statement so that a leftover table on the session does not make
        /// CREATE fail.
        /// </summary>
        private readonly string _tempGuidTableDropSql = @"
                    ;IF OBJECT_ID('tempdb..#TempGuidLookup') IS NOT NULL
                    BEGIN
                        DROP TABLE [#TempGuidLookup]
                    END;
                ";

        public GuidDataMigrator(IEdaCase edaCase) : base(edaCase) { }

        public void Migrate()
        {
            // No IxvaroDirect export means there is no linked legacy case, so the migration ends
            // without changes.
            Export export = EdaCase.ExportModel.GetLastIxvaroDirectExport();
            if (export == null)
            {
                return;
            }

            var exportConfig = export.GetExportConfig();
            var caseIni = exportConfig.IxvaroCaseIni;

            // A blank path or a missing ini file also ends the migration without changes.
            if (string.IsNullOrWhiteSpace(caseIni) || !File.Exists(caseIni))
            {
                return;
            }

            var ixvaroIntegration = new IxvaroInterop.IxvaroIntegration();
            CaseConfiguration caseConfiguration = ixvaroIntegration.CaseManager.LoadCaseConfiguration(caseIni, null);

            var ixvaroServer = caseConfiguration.Database.Server;

            string edaServer = EdaCase.Connector.Server;
            string edaDb = EdaCase.Connector.Database;
            string ixvaroDb = caseConfiguration.Database.Name;

            if (edaServer.Equals(ixvaroServer, StringComparison.OrdinalIgnoreCase))
            {
                UpdateGuids(edaDb, ixvaroDb);
                return;
            }

            // Both connections stay open through all cross-server steps, because a # temp table is
            // visible only to the session that created it.
            using (SqlConnection eda_connection = GetConnection())
            using (SqlConnection ixvaro_connection = GetConnection(caseConfiguration.Database.ConnectionString))
            {
                ixvaroServer = ((string)ExecuteScalar("SELECT @@servername", ixvaro_connection)); // Make sure we get the actual name.
                string edaServerName = ((string)ExecuteScalar("SELECT @@servername", eda_connection));// Make sure we get the actual name.
                // Servers configured under different names that report the same @@servername still
                // take the single-batch path.
                if (edaServerName.Equals(ixvaroServer, StringComparison.OrdinalIgnoreCase))
                {
                    UpdateGuids(edaDb, ixvaroDb);
                    return;
                }

                try
                {
                    ExecuteCommand(_tempGuidTableDropSql + _tempGuidTableCreateSql, eda_connection);
                    ExecuteCommand(_tempGuidTableDropSql + _tempGuidTableCreateSql, ixvaro_connection);

                    // Read from one, write to the other
                    UpdateGuids(_ixvaroGuidsReadSql, _edaGuidsUpdateSql, ixvaro_connection, eda_connection);
                    // Must follow the first call, because its read query excludes items that the
                    // first call already placed in the EDA temp table.
                    UpdateGuids(_edaGuidsReadSql, _ixvaroGuidsUpdateSql, eda_connection, ixvaro_connection);
                    return;
                }
                finally
                {
                    // Cleanup runs even when an update throws; the OBJECT_ID guard makes the drop
                    // harmless where no table exists.
                    ExecuteCommand(_tempGuidTableDropSql, eda_connection);
                    ExecuteCommand(_tempGuidTableDropSql, ixvaro_connection);
                }
            }
        }

        private static SqlConnection GetConnection(string connectionString)
        {
            var conn = new SqlConnection(connectionString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Streams rows from a reader on the source connection into the target's temp table, so
        /// source and target may be on different servers.
        /// </summary>
        private static void PopulateTempTable(DbDataReader reader, SqlConnection connection)
        {
            using (var writer = new SqlBulkCopy(connection))
            {
                writer.DestinationTableName = TempGuidTable;
                writer.WriteToServer(reader);
            }
        }

        private bool CopyData(string commandText, SqlConnection sourceConnection, SqlConnection targetConnection)
        {
            using (SqlCommand readCommand = new SqlCommand(commandText, sourceConnection))
            {
                readCommand.CommandTimeout = LongCommandTimeout;
                using (var reader = readCommand.ExecuteReader())
                {
                    // An empty source skips the bulk copy, and returning false makes UpdateGuids
                    // skip the target update as well.
                    if (!reader.HasRows)
                    {
                        return false;
                    }

                    PopulateTempTable(reader, targetConnection);
                    return true;
                }
            }
        }

        private void ExecuteCommand(string commandText, SqlConnection connection)
        {
            using (SqlCommand command = new SqlCommand(commandText, connection))
            {
                command.CommandTimeout = LongCommandTimeout;
                command.ExecuteNonQuery();
            }
        }

        private object ExecuteScalar(string commandText, SqlConnection connection)
        {
            using (SqlCommand command = new SqlCommand(commandText, connection))
            {
                command.CommandTimeout = LongCommandTimeout;
                return command.ExecuteScalar();
            }
        }

        private void UpdateGuids(string edaDb, string ixvaroDb)
        {
            // Doubling ']' keeps each name inside its bracketed identifier, so a database named
            // a]b becomes [a]]b].
            edaDb = edaDb?.Replace("]", "]]");
            ixvaroDb = ixvaroDb?.Replace("]", "]]");

            // The batch first repairs the legacy GUID format, then copies legacy GUIDs into
            // InventoryItems and DeletedDocuments, and last fills only NULL legacy GUIDs from
            // InventoryItems.
            var sql = $@"
                    -- Make sure IXVARO GUID format is correct if the user didn't open/migrate the IXVARO case yet.
                    ;UPDATE [{ixvaroDb}].[dbo].[tblDoc] SET [_GUID] = LEFT([_GUID], 23) + '-' +  RIGHT([_GUID], 12)
                    WHERE LEN([_GUID]) = 35

                    ;UPDATE ii
                    SET ii.[GUID] = doc.[_GUID]
                    FROM [{edaDb}].[dbo].[InventoryItems] ii
                    JOIN [{ixvaroDb}].[dbo].[tblDoc] doc ON doc.EdaID = ii.Id
                    WHERE doc.[_GUID] IS NOT NULL;

                    ;UPDATE dd
                    SET dd.[GUID] = doc.[_GUID]
                    FROM [{edaDb}].[dbo].[DeletedDocuments] dd
                    JOIN [{ixvaroDb}].[dbo].[tblDoc] doc ON doc.EdaID = dd.InventoryId
                    WHERE doc.[_GUID] IS NOT NULL AND doc.EdaID > 0;

                    ;UPDATE doc
                    SET doc.[_GUID] = ii.[GUID]
                    FROM [{ixvaroDb}].[dbo].[tblDoc] doc 
                    JOIN [{edaDb}].[dbo].[InventoryItems] ii ON doc.EdaID = ii.Id
                    WHERE doc.[_GUID] IS NULL;
                ";

            ExecuteNonQuery(sql, LongCommandTimeout, useTransaction: false);
        }

        /// <summary>
        /// Handles one direction of the cross-server exchange, and runs the target's join update
        /// only if rows were copied.
        /// </summary>
        private void UpdateGuids(string sourceQuery, string targetQuery, SqlConnection sourceConnection, SqlConnection targetConnection)
        {
            if (CopyData(sourceQuery, sourceConnection, targetConnection))
            {
                ExecuteCommand(targetQuery, targetConnection);
            }
        }
    }

}
