/*
 * Stores and reads export records in the Exports table and clears the job and queue rows tied to
 * them, building each command from one shared QueryExecutor. Export rows are turned into Export
 * objects by ParseExport, which both the SELECT queries and AddExport's OUTPUT clause feed.
 * Deleting runs DeleteExportQueueItems first, in its own transaction, and only then soft-deletes
 * the row or removes it with its child rows in a second transaction. State is stored as the
 * ExportState enum name, and Cancelled, State and Detail are read back together by the running,
 * cancelled and checksum queries.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    internal sealed class ExportRepository : IExportRepository, ILegacyUpdateExportRepository
    {
        /// <summary>
        /// Shared executor; each public method builds and runs exactly one command or one
        /// transaction from it, so the repository holds no other state.
        /// </summary>
        private readonly QueryExecutor Qex;

        internal ExportRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        /// <summary>
        /// Created is always UtcNow, whatever newExport holds, and State starts as 'Complete' with
        /// empty Detail, Error and Statistics. The OUTPUT clause returns the inserted row, so the
        /// returned Export carries the database-assigned ID and whatever values the table supplies
        /// for the unlisted columns.
        /// </summary>
        public Export AddExport(Export newExport)
        {
            return Qex.ReturnsScalar(ParseExport)
            .WithText(@"
INSERT INTO [dbo].[Exports] ([Name], [Type], [Pid], [IsApiExport], [Created], [Config], [State], [Detail], [Error], [Statistics])
OUTPUT Inserted.[ID], Inserted.[Pid], Inserted.[Name], Inserted.[Type], Inserted.[IsDeleted], Inserted.[Created], Inserted.[LastExport], Inserted.[State], Inserted.[Detail]
    , Inserted.[Error], Inserted.[Cancelled], Inserted.[Statistics], Inserted.[Config], Inserted.[IsApiExport], Inserted.[RunCount], Inserted.[IxvaroSessionId]
VALUES (@name, @type, @pid, @isApiExport, @created, @config, 'Complete', '', '', '')
")
            .AddStringParameter("@name", newExport.Name)
            .AddStringParameter("@type", newExport.Type.ToString())
            .AddIntParameter("@pid", newExport.Pid)
            .AddBoolParameter("@isApiExport", newExport.IsApiExport)
            .AddDateTimeParameter("@created", DateTime.UtcNow)
            .AddStringParameter("@config", newExport.InnerConfig)
            .Execute();
        }

        /// <summary>
        /// A null or empty list returns without a database call; otherwise the ids travel as one
        /// list parameter and are joined to InventoryItems, so a single statement updates every
        /// matching row.
        /// </summary>
        public void ClearExtractedNativeFilePaths(IEnumerable<int> inventoryIds)
        {
            if (inventoryIds.IsNullOrEmpty())
            {
                return;
            }

            Qex.ReturnsNothing()
                .WithText(@"UPDATE ii SET [ExtractedNativeFilePath] = NULL
FROM [dbo].[InventoryItems] ii
JOIN @inventoryIds ids ON ids.[Value] = ii.[Id]")

                .AddIntListParameter("@inventoryIds", inventoryIds)
                .Execute();
        }

        /// <summary>
        /// Queue cleanup commits in its own transaction before the soft delete runs, so if the
        /// UPDATE fails the jobs and queue items are already gone while the export stays undeleted.
        /// </summary>
        public int DeleteExport(int exportId)
        {
            DeleteExportQueueItems(exportId);

            return Qex.ReturnsNothing()
                .WithText("UPDATE [dbo].[Exports] SET [IsDeleted]=1 WHERE [Id]=@id")
                .AddIntParameter("@id", exportId)
                .WithTimeout(0)
                .Execute();
        }

        /// <summary>
        /// The statements delete errors, locations and items before the Exports row itself, all
        /// inside one transaction. Queue cleanup has already committed separately, so a rollback
        /// here leaves the export intact but its queue rows removed.
        /// </summary>
        public void DeleteExportPermanently(int exportId)
        {
            DeleteExportQueueItems(exportId);

            Action<TransactionQueryExecutor> action = delegate (TransactionQueryExecutor tqex)
            {
                tqex.ReturnsNothing()
                    .WithText(@"
DELETE FROM [dbo].[ExportErrors] WHERE [ExportId] = @exportID;
DELETE FROM [dbo].[ExportLocations] WHERE [ExportID] = @exportID;
DELETE FROM [dbo].[ExportItems] WHERE [ExportID] = @exportID;
DELETE FROM [dbo].[Exports] WHERE [ID] = @exportID;
")
                    .AddIntParameter("@exportID", exportId)
                    .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                    .Execute();
            };
            // A failing delete rolls back and the exception reaches the caller.
            Qex.AsTransaction().Execute(action);
        }

        /// <summary>
        /// Jobs are matched by the five export activity names, written into the SQL text as enum
        /// names, and by Parameter holding the export id. ProcessQueueItems rows match on CfgId
        /// with Process 512 or 1024. All three deletes share one transaction.
        /// </summary>
        public void DeleteExportQueueItems(int exportId)
        {
            string Sql =
            $@"
            DELETE FROM [dbo].[Jobs] WHERE [Type] IN ('{Activities.AddInventoryItems}','{Activities.CreateExportLocations}','{Activities.ExportFiles}','{Activities.CreateLoadFile}','{Activities.CreateAtomicImages}') AND [Parameter] = @exportID;
            DELETE FROM [dbo].[ExportQueueItems] WHERE [ExportId] = @exportID;
            DELETE FROM [dbo].[ProcessQueueItems] WHERE [CfgId] = @exportID  AND [Process] IN ({512}, {1024})
";

            Action<TransactionQueryExecutor> action = delegate (TransactionQueryExecutor tqex)
            {
                tqex.ReturnsNothing()
                    .WithText(Sql)
                    .AddIntParameter("@exportID", exportId)
                    .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                    .Execute();
            };
            Qex.AsTransaction().Execute(action);
        }

        /// <summary>
        /// Only State and Error change; Cancelled and Detail keep their values, unlike
        /// SetExportState.
        /// </summary>
        public void ExportFailed(int exportId, string error)
        {
            Qex.ReturnsNothing()
                .WithText("UPDATE [dbo].[Exports] SET [State]=@State, [Error]=@Error WHERE [Id]=@Id")
                .AddStringParameter("@State", ExportState.Failed.ToString())
                .AddStringParameter("@Error", error)
                .AddIntParameter("@Id", exportId)
                .Execute();
        }

        /// <summary>
        /// Has no IsDeleted filter, so names of soft-deleted exports are included.
        /// </summary>
        public ICollection<string> GetAllExportNames()
        {
            return Qex.ReturnsCollection<string>()
                .WithText("SELECT [Name] FROM [dbo].[Exports]")
                .Execute();
        }

        /// <summary>
        /// Includes soft-deleted rows; each row becomes one dictionary entry keyed by ID.
        /// </summary>
        public IDictionary<int, string> GetAllExportNamesById()
        {
            return Qex.ReturnsCollection(r => new ValueTuple<int, string>(r.GetInt32("ID"), r.GetString("Name")))
                .WithText("SELECT [ID], [Name] FROM [dbo].[Exports]")
                .Execute()
                .ToDictionary(x => x.Item1, x => x.Item2);
        }

        /// <summary>
        /// When includeDeletedExports is true the interpolated fragment is empty, leaving no WHERE
        /// clause; rows always come back ordered by ID.
        /// </summary>
        public ICollection<Export> GetAllExports(bool includeDeletedExports)
        {
            string Sql = $@"
SELECT [ID], [Pid], [Name], [Type], [IsDeleted], [Created], [LastExport], [State], [Detail], [Error], [Cancelled], [Statistics], [Config], [IsApiExport], [RunCount], [IxvaroSessionId]
FROM [dbo].[Exports]
{(includeDeletedExports ? string.Empty : "WHERE [IsDeleted] = 0")}
ORDER BY [ID]
";

            return Qex.ReturnsCollection(ParseExport)
                .WithText(Sql)
                .Execute();
        }

        /// <summary>
        /// Null or empty input returns a new empty list without a query. Distinct sends each id
        /// once; ids with no row are simply absent, deleted exports are not filtered, and without
        /// ORDER BY the result order is up to SQL Server.
        /// </summary>
        public ICollection<Export> GetExports(IEnumerable<int> exportIds)
        {
            if (exportIds.IsNullOrEmpty())
            {
                return new List<Export>();
            }

            return Qex.ReturnsCollection(ParseExport)
                .WithText(@"
SELECT e.[ID], e.[Pid], e.[Name], e.[Type], e.[IsDeleted], e.[Created], e.[LastExport], e.[State], e.[Detail], e.[Error], e.[Cancelled], e.[Statistics], e.[Config], e.[IsApiExport], e.[RunCount], e.[IxvaroSessionId]
FROM [dbo].[Exports] e
INNER JOIN @exportIds ids ON ids.[Value] = e.[ID]
")
                .AddIntListParameter("@exportIds", exportIds.Distinct())
                .Execute();
        }

        /// <summary>
        /// Looks up by ID only, so a soft-deleted export is still returned.
        /// </summary>
        public Export GetExport(int exportId)
        {
            return Qex.ReturnsScalar(ParseExport)
                .WithText(@"
SELECT [ID], [Pid], [Name], [Type], [IsDeleted], [Created], [LastExport], [State], [Detail], [Error], [Cancelled], [Statistics], [Config], [IsApiExport], [RunCount], [IxvaroSessionId]
FROM [dbo].[Exports]
WHERE [ID] = @exportId
")
                .AddIntParameter("@exportId", exportId)
                .Execute();
        }

        /// <summary>
        /// Neither IsDeleted nor ORDER BY is applied, so if several rows share the name, their
        /// order is up to SQL Server.
        /// </summary>
        public Export GetExportByName(string exportName)
        {
            return Qex.ReturnsScalar(ParseExport)
                .WithText(@"
SELECT [ID], [Pid], [Name], [Type], [IsDeleted], [Created], [LastExport], [State], [Detail], [Error], [Cancelled], [Statistics], [Config], [IsApiExport], [RunCount], [IxvaroSessionId]
FROM [dbo].[Exports]
WHERE [Name] = @exportName
")
                .AddStringParameter("@exportName", exportName)
                .Execute();
        }

        /// <summary>
        /// Reads the first column by ordinal and parses the stored name back into ExportState.
        /// </summary>
        public ExportState GetExportState(int exportId)
        {
            return Qex.ReturnsScalar(r => r.GetEnumFromString<ExportState>(0))
                .WithText("SELECT [State] FROM [dbo].[Exports] WHERE [ID] = @exportId")
                .AddIntParameter("@exportId", exportId)
                .Execute();
        }

        /// <summary>
        /// Joins total item count, exported item count, State, Cancelled and CHECKSUM(Detail) with
        /// underscores. For example, 10 items, 4 exported, State Failed and Cancelled 0 give
        /// "10_4_Failed_0_" followed by the checksum number. A change in any part changes the
        /// string. NOLOCK lets the counts include uncommitted rows, and a missing export row makes
        /// the whole concatenation NULL.
        /// </summary>
        public string GetExportStatusChecksum(int exportId)
        {
            return Qex.ReturnsScalar<string>()
                .WithText(@"
SELECT
(
    (SELECT CAST((SELECT COUNT(*) FROM [dbo].[ExportItems] WITH (NOLOCK) WHERE [ExportID]=@exportId) AS NVARCHAR)) + '_' + 
    (SELECT CAST((SELECT COUNT(*) FROM [dbo].[ExportItems] WITH (NOLOCK) WHERE [IsExported]=1 AND [ExportID]=@exportId) AS NVARCHAR)) + '_' + 
    (SELECT TOP 1 [State] + '_' + CAST([Cancelled] AS NVARCHAR) + '_' + CAST(CHECKSUM([Detail]) AS NVARCHAR) FROM [Exports] WITH(NOLOCK) WHERE [ID]=@exportId)
)
")
                .AddIntParameter("exportId", exportId)
                .Execute();
        }

        /// <summary>
        /// Returns the non-deleted export with the lowest ID.
        /// </summary>
        public Export GetFirstExport()
        {
            return Qex.ReturnsScalar(ParseExport)
                .WithText(@"
SELECT TOP 1 [ID], [Pid], [Name], [Type], [IsDeleted], [Created], [LastExport], [State], [Detail], [Error], [Cancelled], [Statistics], [Config], [IsApiExport], [RunCount], [IxvaroSessionId]
FROM [dbo].[Exports]
WHERE [IsDeleted] = 0
ORDER BY [ID]
")
                .Execute();
        }

        /// <summary>
        /// Highest ID wins, so this is the most recently created IXVARODirect export that is not
        /// deleted.
        /// </summary>
        public Export GetLastIxvaroDirectExport()
        {
            return Qex.ReturnsScalar(ParseExport)
                .WithText(@"
SELECT TOP 1 [ID], [Pid], [Name], [Type], [IsDeleted], [Created], [LastExport], [State], [Detail], [Error], [Cancelled], [Statistics], [Config], [IsApiExport], [RunCount], [IxvaroSessionId]
FROM [dbo].[Exports]
WHERE [IsDeleted] = 0 AND [Type] = 'IXVARODirect'
ORDER BY [ID] DESC
")
                .Execute();
        }

        /// <summary>
        /// A missing row yields empty string rather than null; deleted parents still resolve.
        /// </summary>
        public string GetParentExportName(int pid)
        {
            return Qex.ReturnsScalar<string>()
                .WithText("SELECT [Name] FROM [dbo].[Exports] WHERE [ID] = @pid")
                .AddIntParameter("@pid", pid)
                .Execute() ?? string.Empty;
        }

        public bool IsExportCancelled(int exportId)
        {
            return Qex.ReturnsScalar<bool>()
                .WithText("SELECT [Cancelled] FROM [dbo].[Exports] WHERE [ID] = @exportId")
                .AddIntParameter("@exportId", exportId)
                .Execute();
        }

        /// <summary>
        /// Same five activity names that DeleteExportQueueItems writes into its Jobs delete, passed
        /// here as a list parameter.
        /// </summary>
        private static readonly string[] ExportJobTypes =
        [
            Activities.AddInventoryItems.ToString(),
            Activities.CreateExportLocations.ToString(),
            Activities.ExportFiles.ToString(),
            Activities.CreateLoadFile.ToString(),
            Activities.CreateAtomicImages.ToString()
        ];

        /// <summary>
        /// States in which an export counts as not running for IsExportRunning.
        /// </summary>
        private static readonly string[] IdleExportStates =
        [
            ExportState.Complete.ToString(),
            ExportState.Stopped.ToString(),
            ExportState.Failed.ToString()
        ];

        /// <summary>
        /// True when at least one export has a job of an export activity type, is not cancelled,
        /// and has a State outside IdleExportStates. The CASE always yields 1 or 0, which becomes
        /// the bool.
        /// </summary>
        public bool IsExportRunning()
        {
            int Result = Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT CASE
    WHEN EXISTS (
        SELECT 1
        FROM [dbo].[Exports] AS e
        JOIN [dbo].[Jobs] AS j ON j.[Parameter] = e.[Id]
        WHERE j.[Type] IN (SELECT [Value] FROM @ExportJobTypes)
            AND e.[Cancelled] = 0
            AND e.[State] NOT IN (SELECT [Value] FROM @IdleExportStates)
    )
    THEN 1
    ELSE 0
END AS [IsExportRunning];
")
                .AddStringListParameter("@ExportJobTypes", ExportJobTypes)
                .AddStringListParameter("@IdleExportStates", IdleExportStates)
                .Execute();
            return Result > 0;
        }

        /// <summary>
        /// Reads both columns in one query; either a set Cancelled flag or the Failed state gives
        /// true.
        /// </summary>
        public bool IsExportCancelledOrFailed(int exportId)
        {
            (var isCancelled, var state) = Qex.ReturnsScalar(r => (r.GetBoolean("Cancelled"), r.GetEnumFromString<ExportState>("State")))
                .WithText("SELECT [Cancelled], [State] FROM [dbo].[Exports] WHERE [ID] = @exportId")
                .AddIntParameter("@exportId", exportId)
                .Execute();

            return isCancelled || state == ExportState.Failed;
        }

        /// <summary>
        /// Only export.ID is used from the argument. State becomes Complete with the new detail,
        /// and every location of the export is marked incomplete again; both statements go in one
        /// batch.
        /// </summary>
        public void QueueLoadFileGeneration(Export export, string detail)
        {
            Qex.ReturnsNothing()
                .WithText(@"
UPDATE [dbo].[Exports] SET State = @ExportState, [Detail] = @Detail WHERE [ID] = @ExportID;
UPDATE [dbo].[ExportLocations] SET [IsComplete] = 0 WHERE [ExportId] = @ExportID;
")
                .AddStringParameter("@ExportState", ExportState.Complete.ToString())
                .AddStringParameter("@Detail", detail)
                .AddIntParameter("@ExportID", export.ID)
                .Execute();
        }

        public void RenameExport(int exportId, string newName)
        {
            Qex.ReturnsNothing()
                .WithText("UPDATE [dbo].[Exports] SET [Name] = @name WHERE [Id] = @exportId")
                .AddIntParameter("@exportId", exportId)
                .AddStringParameter("@name", newName)
                .Execute();
        }

        /// <summary>
        /// Sets Cancelled and State Complete together, so IsExportRunning stops counting the export
        /// on both conditions.
        /// </summary>
        public void RequestCancellation(int exportId)
        {
            Qex.ReturnsNothing()
                .WithText("UPDATE [dbo].[Exports] SET [State]=@State, [Cancelled]=1 WHERE [Id]=@Id")
                .AddStringParameter("@State", ExportState.Complete.ToString())
                .AddIntParameter("@Id", exportId)
                .Execute();
        }

        /// <summary>
        /// Besides setting State, this resets Error and Detail to empty and Cancelled to 0, which
        /// clears an earlier cancellation or failure; UpdateState touches State alone.
        /// </summary>
        public void SetExportState(int exportId, ExportState state)
        {
            Qex.ReturnsNothing()
                .WithText(@"
UPDATE [dbo].[Exports] SET
    [State]=@State,
    [Error]='',
    [Cancelled]=0,
    [Detail]=''
WHERE [ID]=@Id
")
                .AddStringParameter("@State", state.ToString())
                .AddIntParameter("@Id", exportId)
                .Execute();
        }

        public void UpdateConfig(int exportId, string configValue)
        {
            Qex.ReturnsNothing()
                .WithText("UPDATE [dbo].[Exports] SET [Config] = @config WHERE [Id] = @exportId")
                .AddIntParameter("@exportId", exportId)
                .AddStringParameter("@config", configValue)
                .Execute();
        }

        public void UpdateDetail(int exportId, string exportDetail)
        {
            Qex.ReturnsNothing()
                .WithText("UPDATE [dbo].[Exports] SET [Detail]=@Detail WHERE [Id]=@Id")
                .AddStringParameter("@Detail", exportDetail)
                .AddIntParameter("@Id", exportId)
                .Execute();
        }

        //if LastExport is null it means the export hasn't been ran yet, so it wouldn't make sense to increment RunCount
        public void UpdateLastExport(Export export)
        {
            // With a LastExport value, RunCount goes up by one, for example 3 to 4. Without one,
            // LastExport is set to NULL and RunCount is unchanged. Both statements OUTPUT the
            // resulting RunCount, which is written back onto the passed export.
            string sql = export.LastExport.HasValue
                ? "UPDATE [dbo].[Exports] SET [LastExport]=@LastExport, [RunCount]=[RunCount]+1 OUTPUT INSERTED.[RunCount] WHERE [Id]=@Id"
                : "UPDATE [dbo].[Exports] SET [LastExport]=NULL OUTPUT INSERTED.[RunCount] WHERE [Id]=@Id ";
            // @LastExport is always bound, using SqlDateTime.MinValue when LastExport is null,
            // although the NULL branch's SQL never reads it.
            export.RunCount = Qex.ReturnsScalar<int>()
                .WithText(sql)
                .AddIntParameter("@Id", export.ID)
                .AddDateTimeNullableParameter("@LastExport", export.LastExport ?? SqlDateTime.MinValue.Value)
                .Execute();
        }

        public void UpdateIxvaroSessionId(int exportId, int ixvaroSessionId)
        {
            Qex.ReturnsNothing()
               .WithText("UPDATE [dbo].[Exports] SET [IxvaroSessionId] = @IxvaroSessionId WHERE [ID] = @exportId")
               .AddIntParameter("@exportId", exportId)
               .AddIntParameter("@IxvaroSessionId", ixvaroSessionId)
               .Execute();
        }

        public void UpdateState(int exportId, ExportState state, bool preserveError)
        {
            string text = "UPDATE [dbo].[Exports] SET [State] = @state WHERE [Id] = @id";
            if (preserveError)
            {
                text += " AND [State] <> @error";
            }
            Qex.ReturnsNothing()
                .WithText(text)
                .AddStringParameter("@state", state.ToString())
                .AddIntParameter("@id", exportId)
                .AddStringParameter("@error", ExportState.Failed.ToString())
                .Execute();
        }

        /// <summary>
        /// Every column is read by name, so each query using this needs all sixteen columns,
        /// including AddExport's OUTPUT list. Detail, Error and Config fill the Inner* properties.
        /// </summary>
        private static Export ParseExport(System.Data.Common.DbDataReader r)
        {
            return new Export
            {
                ID = r.GetInt32("ID"),
                Pid = r.GetInt32("Pid"),
                Name = r.GetString("Name"),
                Type = r.GetEnumFromString<ExportType>("Type"),
                IsDeleted = r.GetBoolean("IsDeleted"),
                Created = r.GetDateTime("Created"),
                LastExport = r.GetDateTimeNullable("LastExport"),
                State = r.GetEnumFromString<ExportState>("State"),
                InnerDetail = r.GetString("Detail"),
                InnerError = r.GetString("Error"),
                Cancelled = r.GetBoolean("Cancelled"),
                Statistics = r.GetString("Statistics"),
                InnerConfig = r.GetString("Config"),
                IsApiExport = r.GetBoolean("IsApiExport"),
                RunCount = r.GetInt32("RunCount"),
                IxvaroSessionId = r.GetInt32("IxvaroSessionId")
            };
        }

        /// <summary>
        /// Explicit interface implementation, reachable only through ILegacyUpdateExportRepository.
        /// It reads the four legacy columns for one export with NOLOCK and maps them with the local
        /// function below.
        /// </summary>
        LegacyExportConfiguration ILegacyUpdateExportRepository.GetLegacyExportConfiguration(int exportId)
        {
            return Qex.ReturnsScalar(ParseLegacyExportConfiguration)
                 .WithText(@"
SELECT [IncludeEntireEmailThread], [IncludeAllFilteredItems], [TargetIxvaroCaseName], [TargetIxvaroCaseProjectIni] 
FROM [dbo].[Exports] WITH(NOLOCK) 
WHERE [Id] = @id
")
                 .AddIntParameter("@id", exportId)
                 .Execute();

            LegacyExportConfiguration ParseLegacyExportConfiguration(System.Data.Common.DbDataReader r)
            {
                return new LegacyExportConfiguration
                {
                    IncludeEntireEmailThread = r.GetBoolean("IncludeEntireEmailThread"),
                    IncludeAllFilteredItems = r.GetBoolean("IncludeAllFilteredItems"),
                    TargetIxvaroCaseName = r.GetString("TargetIxvaroCaseName"),
                    TargetIxvaroCaseProjectIni = r.GetString("TargetIxvaroCaseProjectIni")
                };
            }
        }
    }
}
