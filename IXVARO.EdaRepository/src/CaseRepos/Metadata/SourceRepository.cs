/*
 * Reads and writes rows of the Sources table, plus related rows in Exceptions, InventoryItems and
 * tblDoc, through one shared QueryExecutor. Each method starts a fluent command by choosing a
 * result shape (ReturnsNothing, ReturnsScalar or ReturnsCollection), then sets the SQL text,
 * parameters and an optional timeout, and finally calls Execute. Full rows become Source objects
 * through ParseSource; rows returned by inserts go through ParseAddedSource; SourceToInsertValues
 * builds the VALUES tuples and their indexed parameters for both the single and the bulk insert.
 * The Synchronize methods recompute stored counter columns for a list of source ids passed as the
 * int-list parameter @idList, and the state methods store AnalysisState, SourceState and
 * InventoryState as their enum names. Large id sets are handled in batches of 100 or 1000, and
 * some reads are lazy iterators that query batch by batch while the caller enumerates.
 */
using VELMELIA.GenUtils.Sql;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using IXVARO.EdaData;
using VELMELIA.GenUtils.Extensions;
using IXVARO.EdaData.Sources;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    /// <summary>
    /// Implements ISourceRepository with no state of its own beyond the executor, so every method
    /// is a self-contained database round trip or a short series of them.
    /// </summary>
    internal sealed class SourceRepository : ISourceRepository
    {
        /// <summary>
        /// Every command is started from this executor; a builder is normally used for one Execute,
        /// but GetAllSources, GetSourcesForIds and GetSourcesForImportSessionIds keep one builder
        /// and re-run it with updated parameters.
        /// </summary>
        private readonly QueryExecutor Qex;

        /// <summary>
        /// Stores the executor as given; nothing is validated here.
        /// </summary>
        internal SourceRepository(QueryExecutor qex)
        {
            this.Qex = qex;
        }

        /// <summary>
        /// The IF NOT EXISTS check against INFORMATION_SCHEMA makes this safe to run repeatedly.
        /// Because the new column is nullable, existing rows get NULL, and MigrateSource treats
        /// NULL as "original input not yet captured". That means this must have run before
        /// MigrateSource is called.
        /// </summary>
        public void AddOriginalInputColumn()
        {
            this.Qex
                .ReturnsNothing()
                .WithText(@"
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = N'Sources' AND COLUMN_NAME = N'OriginalInput')
BEGIN
	ALTER TABLE [dbo].[Sources] ADD [OriginalInput] nvarchar(max) NULL
END
")
                .Execute();
        }

        /// <summary>
        /// Inserts one source and returns a new Source built from the OUTPUT row, so the caller
        /// gets the database-generated Id and Created values rather than its own object back.
        /// </summary>
        public Source AddSource(Source newSource)
        {
            var parameters = new List<DbParameter>();

            // Index 0 gives the parameter names the suffix 0 (@label0, @creator0 and so on). The
            // call fills the parameters list as a side effect, so it has to run before the list is
            // attached to the command.
            string sourceValues = this.SourceToInsertValues(newSource, parameters, 0);

            // The 13 insert columns must stay in the same order as the 13 values emitted by
            // SourceToInsertValues. The OUTPUT list leaves out the three state columns, and
            // ParseAddedSource fills them with the NotStarted values that were inserted.
            const string queryText = @"
INSERT INTO [dbo].[Sources]
([Label],[Type],[Creator],[InventoryCstdnId],[Input],[Description],[ImportSessionId],[InventoryFailureMessage],[AnalysisState],[SourceState],[InventoryState],[ExcludedFolders],[UfdrPhoneNumbers])
OUTPUT INSERTED.[Id], INSERTED.[Label], INSERTED.[Type], INSERTED.[Creator], INSERTED.[InventoryCstdnId], INSERTED.[Input], INSERTED.[Description], INSERTED.[ImportSessionId], INSERTED.[Created], INSERTED.[ExcludedFolders], INSERTED.[UfdrPhoneNumbers]
    VALUES
===(InsertedCommaSeparatedValues)===
";

            // The marker occurs once in the template, so the single tuple text ends up as the only
            // VALUES row.
            string newQuery = queryText.Replace("===(InsertedCommaSeparatedValues)===", sourceValues);

            // ReturnsScalar maps the single row that OUTPUT produces for a one-row insert.
            Source result = this.Qex
                .ReturnsScalar(ParseAddedSource)
                .WithText(newQuery)
                .AddParameters(parameters)
                .Execute();

            return result;
        }

        /// <summary>
        /// Bulk version of AddSource in one statement. When IsNullOrEmpty reports the input as
        /// empty, it returns a new empty list without touching the database.
        /// </summary>
        public IList<Source> AddSources(IEnumerable<Source> newSources)
        {
            if (newSources.IsNullOrEmpty())
            {
                return new List<Source>();
            }

            // The lambda captures and post-increments this counter, so the tuples get suffixes 0,
            // 1, 2 in enumeration order. For example, the second source uses @label1 and
            // @ufdrPhoneNumbers1. The Select runs once, inside string.Join.
            int index = 0;
            // All sources share this one list. Each source adds six parameters, and SQL Server
            // accepts at most 2100 parameters per request, so one call can carry at most 350
            // sources (2100 / 6).
            IList<DbParameter> parameters = new List<DbParameter>();

            // The tuples are joined with a comma and Environment.NewLine. Two sources give
            // "(...@label0...),", a line break, then "(...@label1...)".
            string allSourceValues =
                string.Join("," + Environment.NewLine, newSources.Select(x => this.SourceToInsertValues(x, parameters, index++)));

            // The rows are inserted through a SELECT from a VALUES derived table aliased as sub. A
            // plain INSERT ... VALUES list is capped by SQL Server at 1000 rows, whereas a derived
            // table is not. The column list after sub must match both the tuple order and the
            // insert column list.
            const string queryText = @"
INSERT INTO [dbo].[Sources]
([Label],[Type],[Creator],[InventoryCstdnId],[Input],[Description],[ImportSessionId],[InventoryFailureMessage],[AnalysisState],[SourceState],[InventoryState],[ExcludedFolders],[UfdrPhoneNumbers])
OUTPUT INSERTED.[Id], INSERTED.[Label], INSERTED.[Type], INSERTED.[Creator], INSERTED.[InventoryCstdnId], INSERTED.[Input], INSERTED.[Description], INSERTED.[ImportSessionId], INSERTED.[Created], INSERTED.[ExcludedFolders], INSERTED.[UfdrPhoneNumbers]
SELECT [Label],[Type],[Creator],[InventoryCstdnId],[Input],[Description],[ImportSessionId],[InventoryFailureMessage],[AnalysisState],[SourceState],[InventoryState],[ExcludedFolders],[UfdrPhoneNumbers] FROM (
    VALUES
===(InsertedCommaSeparatedValues)===
) sub ([Label],[Type],[Creator],[InventoryCstdnId],[Input],[Description],[ImportSessionId],[InventoryFailureMessage],[AnalysisState],[SourceState],[InventoryState],[ExcludedFolders],[UfdrPhoneNumbers])
";

            var newQuery = queryText.Replace("===(InsertedCommaSeparatedValues)===", allSourceValues);

            // SQL Server does not promise that OUTPUT rows come back in the order of the VALUES
            // rows, so the returned list is not positionally tied to newSources.
            IList<Source> sources = this.Qex
                .ReturnsCollection(ParseAddedSource)
                .WithText(newQuery)
                .AddParameters(parameters)
                .WithEstimatedNumberReturnedRows(newSources.Count())
                .Execute();

            return sources;
        }

        /// <summary>
        /// Adds a signed delta to the stored Exceptions counter in the database, so a negative
        /// exceptionChange lowers it. Nothing clamps the result, and the passed Source objects are
        /// not updated.
        /// </summary>
        public void AdjustAnalysisExceptionCounter(int sourceId, int exceptionChange)
        {
            const string query = @"
UPDATE [dbo].[Sources] SET 
    [Exceptions]=[Exceptions] + @ExceptionChange
WHERE [Id]=@SourceId
";

            this.Qex
                .ReturnsNothing()
                .WithText(query)
                .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                .AddIntParameter("@SourceId", sourceId)
                .AddIntParameter("@ExceptionChange", exceptionChange)
                .Execute();
        }

        /// <summary>
        /// Applies several OCR deltas in one UPDATE. Both no-content and cannot-OCR changes go into
        /// Exceptions: noContentChange 2 and cannotOcrChange 1 raise Exceptions by 3, while
        /// errorChange and failureChange adjust Errors and Failures separately.
        /// </summary>
        public void AdjustOcrExceptionCounters(
            int sourceId,
            int noContentChange,
            int cannotOcrChange,
            int errorChange,
            int failureChange)
        {
            const string query = @"
UPDATE [dbo].[Sources] SET 
    [Exceptions]=[Exceptions] + @NoContentChange + @CannotOcrChange,
    [Errors]=[Errors] + @ErrorChange,
    [Failures]=[Failures] + @FailureChange
WHERE [Id]=@SourceId
";

            this.Qex
                .ReturnsNothing()
                .WithText(query)
                .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                .AddIntParameter("@SourceId", sourceId)
                .AddIntParameter("@NoContentChange", noContentChange)
                .AddIntParameter("@CannotOcrChange", cannotOcrChange)
                .AddIntParameter("@ErrorChange", errorChange)
                .AddIntParameter("@FailureChange", failureChange)
                .Execute();
        }

        /// <summary>
        /// Replaces ExcludedFolders with the string exactly as given; this method neither parses
        /// nor merges its contents.
        /// </summary>
        public void ApplyInventoryFilter(int sourceId, string excludedFolders)
        {
            const string query = @"
UPDATE [dbo].[Sources] SET 
    [ExcludedFolders] = @excludedFolders
WHERE [Id] = @sourceId
";
            this.Qex
                .ReturnsNothing()
                .WithText(query)
                .AddIntParameter("@sourceId", sourceId)
                .AddStringParameter("@excludedFolders", excludedFolders)
                .Execute();
        }

        /// <summary>
        /// Writes the new InventoryState and derives the SourceState in the same UPDATE. The
        /// derived SourceState comes from the in-memory source, not from a fresh read.
        /// </summary>
        public void ChangeInventoryState(Source source, InventoryState newState)
        {
            // a completed inventory marks the source as inventoried unless it is pending deletion
            SourceState newSourceState = 
                ((newState == InventoryState.Completed) && (source.SourceState != SourceState.DeletePending)) 
                    ? SourceState.InventoryCompleted 
                    : source.SourceState;

            const string command = @"
UPDATE [dbo].[Sources] 
SET [InventoryState] = @state, [SourceState] = @sourceState 
WHERE [Id] = @id
";
            // Both states are stored as enum names, so renaming an enum member changes the stored
            // text that other queries compare against.
            this.Qex
                .ReturnsNothing()
                .WithText(command)
                .AddStringParameter("@state", newState.ToString())
                .AddStringParameter("@sourceState", newSourceState.ToString())
                .AddIntParameter("@id", source.Id)
                .Execute();
        }

        /// <summary>
        /// Sets SourceState unconditionally, with no check of the current value.
        /// </summary>
        public void ChangeSourceState(int sourceId, SourceState state)
        {
            const string command = "UPDATE [dbo].[Sources] SET [SourceState] = @state WHERE [Id] = @id";

            this.Qex
                .ReturnsNothing()
                .WithText(command)
                .AddIntParameter("@id", sourceId)
                .AddStringParameter("@state", state.ToString())
                .Execute();
        }

        /// <summary>
        /// Removes every row in Sources with one statement; rows in Exceptions are left alone.
        /// </summary>
        public void DeleteAllSources()
        {
            this.Qex
                .ReturnsNothing()
                .WithText("DELETE FROM [dbo].[Sources]")
                .Execute();
        }

        /// <summary>
        /// Deletes only the Sources row; DeleteSourceExceptions clears that source's Exceptions
        /// rows separately.
        /// </summary>
        public void DeleteSource(int sourceId)
        {
            const string command = "DELETE FROM [dbo].[Sources] WHERE [Id] = @sourceId";

            this.Qex
                .ReturnsNothing()
                .WithText(command)
                .AddIntParameter("@sourceId", sourceId)
                .Execute();
        }

        public void DeleteSourceExceptions(int sourceId)
        {
            const string command = "DELETE FROM [dbo].[Exceptions] WHERE [SourceId] = @sourceId";

            this.Qex
                .ReturnsNothing()
                .WithText(command)
                .AddIntParameter("@sourceId", sourceId)
                .Execute();
        }

        /// <summary>
        /// Deletes sources and their Exceptions rows in batches of 100 ids, with the ids written
        /// into the IN lists as integer text. The return value counts ids processed, not rows
        /// deleted: 250 ids run batches of 100, 100 and 50 and return 250 even if some ids match no
        /// row.
        /// </summary>
        public int DeleteSources(IEnumerable<int> sourceIds)
        {
            if (sourceIds.IsNullOrEmpty())
            {
                return 0;
            }
            int numberDeleted = 0;

            // Each later batch comes from Skip over the original sequence, so sourceIds is
            // enumerated again per batch and has to yield the same order every time.
            IList<int> sourceIdsAsList = sourceIds.Take(100).ToList();

            while (sourceIdsAsList.Count > 0)
            {
                string prepStatementList = string.Join(",", sourceIdsAsList);

                // Within each batch, the Exceptions rows go before the Sources rows, the same
                // order as calling DeleteSourceExceptions and then DeleteSource.
                string deleteExceptionsQuery = $"DELETE FROM [dbo].[Exceptions] WHERE [SourceId] IN ({prepStatementList})";
                this.Qex.ReturnsNothing()
                    .WithText(deleteExceptionsQuery)
                    .Execute();

                string deleteSourcesQuery = $"DELETE FROM [dbo].[Sources] WHERE [Id] IN ({prepStatementList})";
                this.Qex.ReturnsNothing()
                    .WithText(deleteSourcesQuery)
                    .Execute();

                numberDeleted += sourceIdsAsList.Count;
                // Skip by the running total moves to the next 100. An empty next batch ends the
                // loop.
                sourceIdsAsList = sourceIds.Skip(numberDeleted).Take(100).ToList();
            }

            return numberDeleted;
        }

        /// <summary>
        /// Moves a source from DeletePending to FailedDelete. The WHERE clause on the current state
        /// means a source in any other state is left untouched, with no error.
        /// </summary>
        public void FailDeletePending(int sourceId)
        {
            // The enum names are written into the SQL as quoted literals through ToString, so only
            // the id needs a parameter.
            string updateQuery = $@"
UPDATE [Sources] SET [SourceState] = '{SourceState.FailedDelete.ToString()}' 
WHERE [Id] = @sourceId AND [SourceState] = '{SourceState.DeletePending.ToString()}'
";
            this.Qex.ReturnsNothing()
                .WithText(updateQuery)
                .AddIntParameter("@sourceId", sourceId)
                .Execute();
        }

        /// <summary>
        /// Marks rows for deletion by writing deleteId into DeletePending for the InventoryItems of
        /// the given sources. When flagIxvaroDocs is true, it also marks tblDoc rows whose EdaId
        /// matches those InventoryItems. Sources are processed in batches of 100, and the result is
        /// the sum of the values Execute returns for each batch. An empty input runs no batch and
        /// returns 0.
        /// </summary>
        public int FlagDocumentsForDelete(IEnumerable<int> sourceIdsForDeletion, int deleteId, bool flagIxvaroDocs)
        {
            int numberFlagged = 0;
            int numberProcessed = 0;

            // Both the short and the long template contain {0}; string.Format puts the same id
            // list into every occurrence. The SQL must therefore contain no other braces. SET
            // NOCOUNT ON comes before the tblDoc update, so that statement does not report a row
            // count.
            string inventoryCommand = flagIxvaroDocs
                ? @"
UPDATE [dbo].[InventoryItems] SET [DeletePending] = @deleteId
WHERE [SourceId] IN ({0}) 

SET NOCOUNT ON
UPDATE d SET d.[DeletePending] = @deleteId
FROM [dbo].[tblDoc] d
JOIN [dbo].[InventoryItems] ii ON ii.[Id] = d.[EdaId]
WHERE ii.[SourceId] IN ({0})
"
                : @"
UPDATE [dbo].[InventoryItems] SET [DeletePending] = @deleteId
WHERE [SourceId] IN ({0}) 
";

            // The batching matches DeleteSources: up to 100 ids per command, with the next batch
            // taken by Skip over the original sequence.
            IList<int> sourcesIdsForDeletionAsList = sourceIdsForDeletion.Take(100).ToList();

            while (sourcesIdsForDeletionAsList.Any())
            {
                string prepStatementList = string.Join(",", sourcesIdsForDeletionAsList);

                string inventoryQuery = string.Format(inventoryCommand, prepStatementList);

                // The long timeout applies to each batch, because every batch can touch many item
                // rows.
                numberFlagged +=
                    this.Qex
                        .ReturnsNothing()
                        .WithText(inventoryQuery)
                        .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                        .AddIntParameter("@deleteId", deleteId)
                        .Execute();

                numberProcessed += sourcesIdsForDeletionAsList.Count;
                sourcesIdsForDeletionAsList = sourceIdsForDeletion.Skip(numberProcessed).Take(100).ToList();
            }

            return numberFlagged;
        }

        /// <summary>
        /// Returns every source id, in no guaranteed order.
        /// </summary>
        public ICollection<int> GetAllSourceIDs()
        {
            string query = "SELECT [Id] FROM [dbo].[Sources]";

            var parseAllSourceIDs = this.Qex
                .ReturnsCollection<int>()
                .WithText(query)
                .Execute();

            return parseAllSourceIDs;
        }

        /// <summary>
        /// Maps Id to Label. ToSortedList orders the entries by Id, independent of the unordered
        /// SELECT.
        /// </summary>
        public SortedList<int, string> GetAllSourceLabels()
        {
            const string query = "SELECT [Id], [Label] FROM [dbo].[Sources]";

            var labelTuples = this.Qex
                .ReturnsCollection(r => (r.GetInt32("Id"), r.GetString("Label")))
                .WithText(query)
                .Execute();

            var result = labelTuples.ToSortedList(i => i.Item1, l => l.Item2);

            return result;
        }

        /// <summary>
        /// Lazy iterator: no query runs until enumeration starts. Rows are then fetched in pages of
        /// 1000 ordered by Id. The loop stops only after a page comes back empty, so 2500 rows take
        /// four queries (1000, 1000, 500, then 0).
        /// </summary>
        public IEnumerable<Source> GetAllSources()
        {
            var startingIndex = 0;

            // return successive groups of 1000 Sources at a time or all of them if the number left is fewer than 1000.
            const string pagedQuery = @"
SELECT * FROM [dbo].[Sources]
ORDER BY [Id]
  OFFSET @startingIndex ROWS
  FETCH NEXT 1000 ROWS ONLY
";
            // The builder is built once, outside the loop, and then re-executed for each page with
            // a new offset.
            var sourceQuery = this.Qex
                .ReturnsCollection(this.ParseSource)
                .WithText(pagedQuery)
                .WithTimeout(EdaCaseRepository.LongCommandTimeout);

            IList<Source> currentBatch;

            do
            {
                // AddOrUpdateIntParameter replaces the value of @startingIndex on the reused
                // builder rather than adding a second parameter with that name.
                currentBatch = 
                    sourceQuery
                        .AddOrUpdateIntParameter("@startingIndex", startingIndex)
                        .Execute();

                foreach (var source in currentBatch)
                {
                    yield return source;
                }

                // The offset advances by the number of rows actually returned, which keeps OFFSET
                // aligned with the Id ordering.
                startingIndex += currentBatch.Count;
            }
            while (currentBatch.Count > 0);
        }

        /// <summary>
        /// Totals analysis counts over the listed sources in one aggregate row: DocCount is the sum
        /// of Analyzed plus AnalysisYield, and ErrorCount is the sum of AnalysisFailures. For
        /// example, sources with (10, 5, 1) and (3, 0, 2) give DocCount 18 and ErrorCount 3. An
        /// empty list returns a fresh NotificationData without a query.
        /// </summary>
        public NotificationData GetAnalysisDocumentCountsForSources(IEnumerable<int> sourceIds)
        {
            if (sourceIds.IsNullOrEmpty())
            {
                return new NotificationData();
            }

            // The RIGHT OUTER JOIN keeps list ids that match no source. Their NULL columns are
            // skipped by SUM, and an aggregate with no GROUP BY still returns one row.
            string queryText = @"
;WITH 
XmlSources ( [SourceId] )
AS (
	SELECT [Value] AS [SourceId]
    FROM @idList
), 
SourceCounts ( [TotalAnalyzed], [TotalAnalysisFailures] )
AS (
	SELECT SUM([Analyzed] + [AnalysisYield]) AS [TotalAnalyzed]
          ,SUM([AnalysisFailures]) AS [TotalAnalysisFailures]
	FROM Sources s RIGHT OUTER JOIN XmlSources ON s.[Id] = XmlSources.[SourceId]
)
SELECT [TotalAnalyzed], [TotalAnalysisFailures] 
FROM SourceCounts
";

            // When no listed id matches, the sums are NULL; the second argument of GetInt32
            // supplies 0 for that case.
            NotificationData result = 
                this.Qex.ReturnsScalar(r => new NotificationData
                {
                    DocCount = r.GetInt32("TotalAnalyzed", 0),
                    ErrorCount = r.GetInt32("TotalAnalysisFailures", 0)
                })
                .WithText(queryText)
                .AddIntListParameter("@idList", sourceIds)
                .Execute();

            return result;
        }

        /// <summary>
        /// Counts all rows in Sources.
        /// </summary>
        public int GetCountOfSources()
        {
            const string query = "SELECT COUNT(*) FROM [dbo].[Sources]";

            return this.Qex
                .ReturnsScalar<int>()
                .WithText(query)
                .Execute();
        }

        /// <summary>
        /// Counts a custodian's sources through an inner join, so only sources whose custodian row
        /// exists in Custodians are counted.
        /// </summary>
        public int GetCountOfSourcesForCustodian(int custodianId)
        {
            string query = @"
SELECT COUNT(*) FROM [dbo].[Sources] s
INNER JOIN [dbo].[Custodians] c ON c.[Id] = s.[InventoryCstdnId]
WHERE c.[Id] = @custodianId
";
            return this.Qex
                .ReturnsScalar<int>()
                .WithText(query)
                .AddIntParameter("@custodianId", custodianId)
                .Execute();
        }

        /// <summary>
        /// Returns the source with the lowest Id.
        /// </summary>
        public Source GetFirstSource()
        {
            const string query = "SELECT TOP 1 * FROM [dbo].[Sources] ORDER BY [Id]";

            Source source = this.Qex
                .ReturnsScalar(this.ParseSource)
                .WithText(query)
                .Execute();

            return source;
        }

        /// <summary>
        /// The enum name is placed into the SQL as a quoted literal, and the lowest Id of that type
        /// is returned.
        /// </summary>
        public Source GetFirstSourceByType(SourceType type)
        {
            string query = "SELECT TOP 1 * FROM [dbo].[Sources] WHERE [Type] = '" + type.ToString() +
                           @"' ORDER BY [Id]";

            Source source = this.Qex
                .ReturnsScalar(this.ParseSource)
                .WithText(query)
                .Execute();

            return source;
        }

        /// <summary>
        /// Labels are not assumed unique here; ORDER BY [Id] makes TOP 1 pick the oldest matching
        /// row by Id.
        /// </summary>
        public Source GetFirstSourceForLabel(string label)
        {
            const string queryText = @"
SELECT TOP 1 * FROM [dbo].[Sources]
WHERE [Label] = @label 
ORDER BY [Id]
";
            Source source = this.Qex
                .ReturnsScalar(this.ParseSource)
                .WithText(queryText)
                .AddStringParameter("@label", label)
                .Execute();

            return source;
        }

        /// <summary>
        /// Looks up a single source by its primary id.
        /// </summary>
        public Source GetSource(int sourceId)
        {
            const string queryText = @"
SELECT * FROM [dbo].[Sources] 
WHERE [Id] = @sourceId
";
            Source source = this.Qex
                .ReturnsScalar(this.ParseSource)
                .WithText(queryText)
                .AddIntParameter("@sourceId", sourceId)
                .Execute();

            return source;
        }

        /// <summary>
        /// Reads the source ids for one custodian directly from InventoryCstdnId, without a join to
        /// Custodians.
        /// </summary>
        public IEnumerable<int> GetSourceIdsForCustodian(int custodianId)
        {
            const string queryText = @"
SELECT [Id] 
FROM [dbo].[Sources] s
WHERE s.[InventoryCstdnId] = @CustodianId
";
            var custodianIds = this.Qex
                .ReturnsCollection<int>()
                .WithText(queryText)
                .AddIntParameter("@CustodianId", custodianId)
                .Execute();

            return custodianIds;
        }

        /// <summary>
        /// Returns ids of sources whose SourceState is in the given set. Each name is quoted and
        /// comma-joined: states A and B become 'A','B' inside IN (...). An empty set returns an
        /// empty sequence without a query.
        /// </summary>
        public IEnumerable<int> GetSourceIdsForSourceStates(IEnumerable<SourceState> states, int procSessId)
        {
            if (states.IsNullOrEmpty())
            {
                return Enumerable.Empty<int>();
            }
            string stateList = "'" + string.Join("','", states.Select(x => x.ToString())) + "'";

            string query = $@"
SELECT [Id]
FROM [dbo].[Sources]
WHERE [SourceState] IN ({stateList})
";
            var sourceIds = this.Qex
                .ReturnsCollection<int>()
                .WithText(query)
                .Execute();

            return sourceIds;
        }

        /// <summary>
        /// Reads Id, Input and Label for every source. The local function maps those three columns
        /// into the result objects.
        /// </summary>
        public IEnumerable<SourceMigrationValidationData> GetSourceMigrationValidationData()
        {
            SourceMigrationValidationData ParseSourceMigrationValidationData(DbDataReader reader)
            {
                return new SourceMigrationValidationData
                {
                    Id = reader.GetInt32("Id"),
                    Input = reader.GetString("Input"),
                    Label = reader.GetString("Label")
                };
            }

            const string query = "SELECT [Id], [Input], [Label] FROM [dbo].[Sources]";

            var sources = this.Qex
                .ReturnsCollection(ParseSourceMigrationValidationData)
                .WithText(query)
                .Execute();

            return sources;
        }

        /// <summary>
        /// Returns full Source rows for one custodian by joining Custodians, so a source whose
        /// custodian row is missing is not returned.
        /// </summary>
        public IEnumerable<Source> GetSourcesForCustodian(int custodianId)
        {
            const string queryText = @"
SELECT * FROM [dbo].[Sources] s
INNER JOIN [dbo].[Custodians] c ON c.[Id] = s.[InventoryCstdnId]
WHERE c.[Id] = @custodianId
";
            IEnumerable<Source> sources = this.Qex
                .ReturnsCollection(this.ParseSource)
                .WithText(queryText)
                .AddIntParameter("@custodianId", custodianId)
                .Execute();

            return sources;
        }

        /// <summary>
        /// Lazy iterator that fetches sources by id in batches of 1000, passing each batch as a
        /// table-valued int list. Because the list is joined rather than tested with IN, an id
        /// repeated within a batch returns its row twice. Rows come back in no guaranteed order,
        /// and null or empty input yields nothing.
        /// </summary>
        public IEnumerable<Source> GetSourcesForIds(IEnumerable<int> sourceIds)
        {
            if (sourceIds.IsNullOrEmpty())
            {
                yield break;
            }

            const string queryText = @"
SELECT * FROM [dbo].[Sources] s 
JOIN @idList ids ON ids.[Value] = s.[Id]
";
            // This one builder serves every batch; each batch only swaps the @idList value through
            // AddOrUpdateIntListParameter.
            var storedProcQuery = this.Qex
                .ReturnsCollection(this.ParseSource)
                .WithText(queryText)
                .WithEstimatedNumberReturnedRows(1000);

            int currentCount = 0;

            var idBatch = sourceIds.Take(1000).ToList();

            while (idBatch.Count > 0)
            {
                IList<Source> sources = 
                    storedProcQuery
                        .AddOrUpdateIntListParameter("@idList", idBatch)
                        .Execute();

                currentCount += idBatch.Count;

                foreach (Source s in sources)
                {
                    yield return s;
                }

                // Later batches come from Skip over the original sequence, so sourceIds is
                // enumerated once per batch.
                idBatch = sourceIds.Skip(currentCount).Take(1000).ToList();
            }
        }

        /// <summary>
        /// Same lazy, 1000-per-batch pattern as GetSourcesForIds, but matching ImportSessionId. One
        /// session id can match many sources, so a batch can return more rows than the 1000 the
        /// estimate suggests.
        /// </summary>
        public IEnumerable<Source> GetSourcesForImportSessionIds(IEnumerable<int> importSessionIds)
        {
            if (importSessionIds.IsNullOrEmpty())
            {
                yield break;
            }

            const string queryText = @"
SELECT * FROM [dbo].[Sources] s 
JOIN @idList ids ON ids.[Value] = s.[ImportSessionId]
";
            var storedProcQuery = this.Qex
                .ReturnsCollection(this.ParseSource)
                .WithText(queryText)
                .WithEstimatedNumberReturnedRows(1000);

            int currentCount = 0;

            var idBatch = importSessionIds.Take(1000).ToList();

            while (idBatch.Count > 0)
            {
                // This updates the reused builder's list parameter in place before running it.
                storedProcQuery.AddOrUpdateIntListParameter("@idList", idBatch);

                IList<Source> sources = storedProcQuery.Execute();

                currentCount += idBatch.Count;

                foreach (Source s in sources)
                {
                    yield return s;
                }

                idBatch = importSessionIds.Skip(currentCount).Take(1000).ToList();
            }
        }

        public IEnumerable<Source> GetSourcesForImportSet(int importSetId, int custodianId)
        {
            const string queryTextAll = @"
SELECT * FROM [dbo].[Sources] 
WHERE [ImportSessionId] = @importSessionId 
";
            const string queryTextForCustodian = @"
SELECT * FROM [dbo].[Sources] 
WHERE [ImportSessionId] = @importSessionId 
 AND [InventoryCstdnId] = @custodianId";

            IList<Source> sources = 
                this.Qex
                    .ReturnsCollection(this.ParseSource)
                    .WithText(queryTextAll)
                    .AddIntParameter("@importSessionId", importSetId)
                    .If(
                        custodianId > 0,
                        c =>
                        {
                            c.WithText(queryTextForCustodian)
                                .AddIntParameter("@custodianId", custodianId);
                        })
                    .Execute();

            return sources;
        }

        /// <summary>
        /// Same quoting pattern as GetSourceIdsForSourceStates, but filtering on AnalysisState; an
        /// empty set returns an empty list without a query.
        /// </summary>
        public ICollection<int> GetSourcesIdsForAnalysisStates(
            IEnumerable<AnalysisState> states, int procSessId)
        {
            if (states.IsNullOrEmpty())
            {
                return new List<int>(0);
            }
            string stateList = "'" + string.Join("','", states.Select(x => x.ToString())) + "'";

            string query = $@"
SELECT [Id]
FROM [dbo].[Sources]
WHERE [AnalysisState] IN ({stateList})
";
            var sourceIds = this.Qex
                .ReturnsCollection<int>()
                .WithText(query)
                .Execute();

            return sourceIds;
        }

        /// <summary>
        /// Returns sources whose InventoryState is still NotStarted. Any importSessionId of 0 or
        /// more restricts the result to that session, including session 0; a negative value returns
        /// matches from all sessions.
        /// </summary>
        public ICollection<Source> GetUncommittedSources(int importSessionId)
        {
            const string queryText = @"
SELECT * FROM [dbo].[Sources]
WHERE [InventoryState] = @inventoryState 
";
            const string queryTextWithSessionId = @"
SELECT * FROM [dbo].[Sources]
WHERE [InventoryState] = @inventoryState 
 AND [ImportSessionId] = @importSessionId";

            var sources = this.Qex
                .ReturnsCollection(this.ParseSource)
                .WithText(queryText)
                .AddStringParameter("@inventoryState", InventoryState.NotStarted.ToString())
                .If(
                    importSessionId >= 0,
                    c =>
                    {
                        c.WithText(queryTextWithSessionId)
                            .AddIntParameter("@importSessionId", importSessionId);
                    })
                .Execute();

            return sources;
        }

        /// <summary>
        /// Returns true when at least one InventoryItems row of the given sources has a matching
        /// row in review.ReviewInventoryItems. The ids are written into the IN list as integer
        /// text, and an empty input returns false without a query.
        /// </summary>
        public bool HasAnyReviewsInProgress(IEnumerable<int> sourceIds)
        {
            if (sourceIds.IsNullOrEmpty())
            {
                return false;
            }
            string idString = string.Join(",", sourceIds.Select(x => x.ToString()));

            string query = $@"
SELECT COUNT(it.Id) FROM 
[dbo].[InventoryItems] it 
INNER JOIN [review].[ReviewInventoryItems] rit
    ON it.Id = rit.[InventoryItemId] 
WHERE it.[SourceId] IN ({idString})
";
            return this.Qex
                .ReturnsScalar<int>().WithText(query)
                .Execute() > 0;
        }

        /// <summary>
        /// True as soon as any source has an InventoryState other than NotStarted. The NOLOCK hint
        /// lets the read see uncommitted changes instead of waiting on locks.
        /// </summary>
        public bool HasCommittedSources()
        {
            string query = $@"
SELECT CASE WHEN EXISTS (
    SELECT 1 FROM [dbo].[Sources] WITH (NOLOCK) 
    WHERE [InventoryState] <> '{InventoryState.NotStarted.ToString()}'
) THEN 1 ELSE 0 END
";
            return this.Qex
                .ReturnsScalar<int>()
                .WithText(query)
                .Execute() > 0;
        }

        /// <summary>
        /// EXISTS turns the check into 0 or 1, so the comparison with 0 yields whether the source
        /// has any InventoryItems row.
        /// </summary>
        public bool HasDocuments(int sourceId)
        {
            const string query = @"
SELECT CASE WHEN EXISTS (
    SELECT 1 FROM [dbo].[InventoryItems] WITH (NOLOCK) 
    WHERE [SourceId] = @sourceId
) THEN 1 ELSE 0 END
";
            return this.Qex
                .ReturnsScalar<int>()
                .WithText(query)
                .AddIntParameter("@sourceId", sourceId)
                .Execute() > 0;
        }

        /// <summary>
        /// Replaces Input and Description, saving the pre-migration Input only on the first
        /// migration. For example, migrating from A to B stores OriginalInput A and Input B; a
        /// later migration to C leaves OriginalInput at A. The OriginalInput column has to exist,
        /// which AddOriginalInputColumn ensures.
        /// </summary>
        public void MigrateSource(int sourceId, string newInput, string newDescription)
        {
            const string command = @"
IF ((SELECT [OriginalInput] FROM [dbo].[Sources] WHERE [Id]=@id) IS NULL)
BEGIN
    UPDATE [dbo].[Sources] SET [OriginalInput]=[Input] WHERE [Id]=@id
END
UPDATE [dbo].[Sources] SET [Input]=@input,[Description]=@desc WHERE [Id]=@id
";

            this.Qex
                .ReturnsNothing()
                .WithText(command)
                .AddIntParameter("@id", sourceId)
                .AddStringParameter("@input", newInput)
                .AddStringParameter("@desc", newDescription)
                .Execute();
        }

        /// <summary>
        /// Derives AnalysisState and SourceState from the counters on the passed object, not from
        /// the table. If the Synchronize methods have just refreshed the stored counters, the
        /// object needs to be reloaded first for this result to reflect them.
        /// </summary>
        public void RefreshAnalysisState(Source source)
        {
            // desired end-result Source SourceState and AnalysisState field values
            var sourceState = source.SourceState;
            var analysisState = AnalysisState.Analyzing;
            // Analysis counts as caught up when the inventoried items are covered by the analyzed
            // items plus failures. Inventoried 100, Analyzed 95 and AnalysisFailures 5 gives 100
            // <= 100, so the queue is checked; Analyzed 90 with 5 failures stays Analyzing.
            if (source.Inventoried <= (source.Analyzed + source.AnalysisFailures))
            {
                // analysis is not pending, determine if there are imports in the analyzer queue
                const string queryText = @"
SELECT CASE WHEN EXISTS (
    SELECT 1 FROM [dbo].[AnalyzerQueueItems] WITH (NOLOCK) 
    WHERE [SourceId] = @sourceId
) THEN 1 ELSE 0 END
";
                // EXISTS gives 1 when any AnalyzerQueueItems row for this source remains, and 0
                // otherwise.
                var pendingImportsInAnalyzerQueue = 
                    this.Qex.ReturnsScalar<int>()
                        .WithText(queryText)
                        .AddIntParameter("@sourceId", source.Id)
                        .Execute();

                // if none found then analysis is complete
                analysisState =
                    (pendingImportsInAnalyzerQueue == 0)
                        ? AnalysisState.AnalysisCompleted
                        : AnalysisState.Analyzing;
            }
            else
            {
                analysisState = AnalysisState.Analyzing;
            }

            // while analysis is still running the source is marked as processing, unless it is pending deletion
            if ((analysisState == AnalysisState.Analyzing) && (source.SourceState != SourceState.DeletePending))
            {
                sourceState = SourceState.Processing;
            }

            // The write is skipped entirely when both derived states equal the object's current
            // ones.
            this.SetSourceEntityStates(source, analysisState, sourceState);
        }

        /// <summary>
        /// Writes both states only when at least one of them differs from the values on the passed
        /// object. The comparison uses those in-memory values, and the object itself is not updated
        /// afterwards.
        /// </summary>
        public void SetSourceEntityStates(Source source, AnalysisState newAnalysisState, SourceState newSourceState)
        {
            if ((source.AnalysisState == newAnalysisState) && (source.SourceState == newSourceState))
            {
                return;
            }

            const string queryText = @"
UPDATE [dbo].[Sources] 
SET [AnalysisState] = @newAnalysisState, [SourceState] = @newSourceState
WHERE [Id] = @id
";
            this.Qex
                .ReturnsNothing()
                .WithText(queryText)
                .AddStringParameter("@newAnalysisState", newAnalysisState.ToString())
                .AddStringParameter("@newSourceState", newSourceState.ToString())
                .AddIntParameter("@id", source.Id)
                .Execute();
        }

        /// <summary>
        /// Sets all three state columns for every listed source in one UPDATE. The ids are written
        /// into the IN list as integer text, without batching, and an empty input returns without a
        /// query.
        /// </summary>
        public void SetSourceStates(
            IEnumerable<int> sourceIds, 
            AnalysisState newAnalysisState, 
            SourceState newSourceState, 
            InventoryState newInventoryState)
        {
            if (sourceIds.IsNullOrEmpty())
            {
                return;
            }

            string updateQuery = $@"
UPDATE [dbo].[Sources]
SET [AnalysisState] = @newAnalysisState, [SourceState] = @newSourceState, [InventoryState] = @newInventoryState
WHERE [Id] IN ({string.Join(",", sourceIds.Select(x => x.ToString()))})
";
            this.Qex
                .ReturnsNothing()
                .WithText(updateQuery)
                .AddStringParameter("@newAnalysisState", newAnalysisState.ToString())
                .AddStringParameter("@newSourceState", newSourceState.ToString())
                .AddStringParameter("@newInventoryState", newInventoryState.ToString())
                .Execute();
        }

        /// <summary>
        /// Recomputes the analysis counter columns of each listed source from its InventoryItems
        /// rows in one UPDATE. Each CTE LEFT JOINs the id list to InventoryItems with its own
        /// filter, so every listed source gets a row even with no matching items: COUNT then gives
        /// 0, and SUM gives NULL, which COALESCE turns into 0. Emails combines level-0 category
        /// matches with level-1 originator matches, so 3 plus 4 stores 7. EmailAttachments adds the
        /// EAtt and OrigCounts values.
        /// </summary>
        public void SynchronizeAnalysisCounters(IEnumerable<int> sourceIds, IEnumerable<int> excludedFileTypes)
        {
            // The excluded file type ids are written into the SQL as an integer list and used by
            // the two NOT IN filters in EAtt and OrigCounts.
            string typeIds = string.Join<int>(",", excludedFileTypes);
            string syncQuery = $@"
;WITH 
XmlSources ( [SourceId] )
AS (
	SELECT [Value] AS [SourceId]
    FROM @idList
)
,Lev0 ( [SourceId], [Analyzed], [Emails], [ForensicImages], [MailStores], [Archives] )
AS (
	SELECT XmlSources.[SourceId]
		,SUM(CASE WHEN i.[Analyzed]=1 THEN 1 ELSE 0 END) AS [Analyzed]
		,SUM(CASE WHEN i.[FileCat] IN (6,7) THEN 1 ELSE 0 END) AS [Emails]
		,SUM(CASE WHEN i.[FileCat] IN (24) THEN 1 ELSE 0 END) AS [ForensicImages]
		,SUM(CASE WHEN i.[FileCat] IN (8,9,20,21) THEN 1 ELSE 0 END) AS [MailStores]
		,SUM(CASE WHEN i.[FileCat] IN (11,12,13,14,15,16,17,18,19,23) THEN 1 ELSE 0 END) AS [Archives]
	FROM XmlSources 
		LEFT OUTER JOIN [dbo].[InventoryItems] i WITH(NOLOCK) ON i.[SourceId] = XmlSources.[SourceId] AND i.[Lvl] = 0
	GROUP BY XmlSources.SourceId
)
,Lev1 ( [SourceId], [Emails] ) AS
(
	SELECT XmlSources.[SourceId]
		,COUNT(i.[Id]) AS [Emails]
	FROM XmlSources 
		LEFT OUTER JOIN [dbo].[InventoryItems] i WITH(NOLOCK) ON i.[SourceId] = XmlSources.[SourceId] AND i.[Lvl] = 1 AND i.[Originator] IN (8,9,20,21)
	GROUP BY XmlSources.SourceId
)
,AYield ( [SourceId], [AnalysisYield], [AnalysisYieldSize] ) AS
(
	SELECT XmlSources.[SourceId]
		,COUNT(i.[Id]) AS [AnalysisYield]
		,SUM(i.[Size]) AS [AnalysisYieldSize]
	FROM XmlSources 
		LEFT OUTER JOIN [dbo].[InventoryItems] i WITH(NOLOCK) ON i.[SourceId] = XmlSources.[SourceId] AND i.[Lvl] > 0
	GROUP BY XmlSources.SourceId
)
,EAtt ( [SourceId], [EmailAttachments] ) AS
(
	SELECT XmlSources.[SourceId]
		,SUM(CASE WHEN i.[Originator] IN (8,9,20,21) THEN 1 ELSE 0 END) AS [EmailAttachments]
	FROM XmlSources 
		LEFT OUTER JOIN [dbo].[InventoryItems] i WITH(NOLOCK) ON i.[SourceId] = XmlSources.[SourceId] AND i.[Lvl] > 1 AND i.FileType NOT IN ({typeIds})
	GROUP BY XmlSources.SourceId
)
,FileHash ( [SourceId], [CustomFileHashes] ) AS
(
	SELECT XmlSources.[SourceId]
		,COUNT(i.[Id]) AS [CustomFileHashes]
	FROM XmlSources 
		LEFT OUTER JOIN [dbo].[InventoryItems] i WITH(NOLOCK) ON i.[SourceId] = XmlSources.[SourceId] AND i.[CustomFileHash] > 0 
	GROUP BY XmlSources.SourceId
)
,OrigCounts ( [SourceId], [EmailAttachments], [ArchiveFiles], [ForensicImageAttachments] ) AS
(
	SELECT XmlSources.[SourceId]
		,SUM(CASE WHEN i.[Originator] IN (6,7) THEN 1 ELSE 0 END) AS [EmailAttachments]
		,SUM(CASE WHEN i.[Originator] IN (11,12,13,14,15,16,17,18,19,23,27) THEN 1 ELSE 0 END) AS [ArchiveFiles]
		,SUM(CASE WHEN i.[Originator] IN (24) THEN 1 ELSE 0 END) AS [ForensicImageAttachments]
	FROM XmlSources 
		LEFT OUTER JOIN [dbo].[InventoryItems] i WITH(NOLOCK) ON i.[SourceId] = XmlSources.[SourceId] AND i.FileType NOT IN ({typeIds}) 
	GROUP BY XmlSources.SourceId
)
,FamPar ( [SourceId], [Count], [Size] ) AS
(
	SELECT XmlSources.[SourceId]
		,COUNT(i.[Id]) AS [Count]
		,SUM(i.[Size]) AS [Size]
	FROM XmlSources 
		LEFT OUTER JOIN [dbo].[InventoryItems] i WITH(NOLOCK) ON i.[SourceId] = XmlSources.[SourceId] AND i.[Id] = i.[FamilyPid] AND i.[IsFilterable] = 1
	GROUP BY XmlSources.SourceId
)
,FamCounts ( [SourceId], [FamilyCount], [FamilySize] ) AS
(
	SELECT XmlSources.[SourceId]
		,SUM(i.[FamilyCount]) AS [FamilyCount]
		,SUM(i.[FamilySize]) AS [FamilySize]
	FROM XmlSources 
		LEFT OUTER JOIN [dbo].[InventoryItems] i WITH(NOLOCK) ON i.[SourceId] = XmlSources.[SourceId]
	GROUP BY XmlSources.SourceId
)
UPDATE S
SET S.[Analyzed] = COALESCE(L0.[Analyzed], 0)
   ,S.[AnalysisYield] = COALESCE(AY.[AnalysisYield], 0)
   ,S.[AnalysisYieldSize] = COALESCE(AY.[AnalysisYieldSize], 0)
   ,S.[CustomFileHashes] = COALESCE(FH.[CustomFileHashes], 0)
   ,S.[MailStores] = COALESCE(L0.[MailStores], 0)
   ,S.[Emails] = COALESCE(L0.[Emails], 0) + COALESCE(L1.[Emails], 0)
   ,S.[EmailAttachments] = COALESCE(EA.[EmailAttachments], 0) + COALESCE(OC.[EmailAttachments], 0)
   ,S.[Archives] = COALESCE(L0.[Archives], 0)
   ,S.[ArchiveFiles] = COALESCE(OC.[ArchiveFiles], 0)
   ,S.[ForensicImages] = COALESCE(L0.[ForensicImages], 0)
   ,S.[ForensicImageAttachments] = COALESCE(OC.[ForensicImageAttachments], 0)
   ,S.[Count] = COALESCE(FP.[Count], 0)
   ,S.[Size] = COALESCE(FP.[Size], 0)
   ,S.[FamilyCount] = COALESCE(FC.[FamilyCount], 0)
   ,S.[FamilySize] = COALESCE(FC.[FamilySize], 0)
FROM Sources S 
    JOIN XmlSources xs on xs.SourceId = s.Id
	LEFT OUTER JOIN Lev0 L0 ON S.Id = L0.SourceId
	LEFT OUTER JOIN Lev1 L1 ON S.Id = L1.SourceId
	LEFT OUTER JOIN AYield AY ON S.Id = AY.SourceId
	LEFT OUTER JOIN EAtt EA ON S.Id = EA.SourceId
	LEFT OUTER JOIN FileHash FH ON S.Id = FH.SourceId
	LEFT OUTER JOIN OrigCounts OC ON S.Id = OC.SourceId
	LEFT OUTER JOIN FamPar FP ON S.Id = FP.SourceId
	LEFT OUTER JOIN FamCounts FC ON S.Id = FC.SourceId
";
            // The query text is built first, but nothing is sent to the database for an empty id
            // list.
            if (sourceIds.IsNullOrEmpty())
            {
                return;
            }

            // The long timeout is used because every CTE scans the InventoryItems rows of each
            // listed source.
            this.Qex
                .ReturnsNothing()
                .WithText(syncQuery)
                .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                .AddIntListParameter("@idList", sourceIds)
                .Execute();
        }
        
        /// <summary>
        /// Stores Duplicates and DuplicatesSize as the summed FamilyCount and FamilySize of items
        /// flagged Duplicate = 1, Nist = 0 and IsFilterable = 1. A listed source with no such items
        /// still gets a grouped row with NULL sums, which COALESCE resets to 0.
        /// </summary>
        public void SynchronizeDuplicateCounters(IEnumerable<int> sourceIds)
        {
            if (sourceIds.IsNullOrEmpty())
            {
                return;
            }

            const string query = @"
;WITH 
XmlSources ( [SourceId] )
AS (
	SELECT [Value] AS [SourceId]
    FROM @idList
), 
SourceCounts ( [SourceId], [Duplicates], [DuplicatesSize] )
AS (
	SELECT XmlSources.[SourceId]
		,SUM(i.[FamilyCount])
		,SUM(i.[FamilySize])
	FROM XmlSources 
		LEFT OUTER JOIN [dbo].[InventoryItems] i WITH(NOLOCK) ON i.[SourceId] = XmlSources.[SourceId] AND i.[Nist] = 0 AND i.[Duplicate] = 1 AND i.[IsFilterable] = 1
	GROUP BY XmlSources.SourceId
)
UPDATE S
SET S.[Duplicates] = COALESCE(SC.[Duplicates], 0)
   ,S.[DuplicatesSize] = COALESCE(SC.[DuplicatesSize], 0)
FROM Sources S JOIN SourceCounts SC ON S.Id = SC.SourceId
";
            this.Qex
                .ReturnsNothing()
                .WithText(query)
                .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                .AddIntListParameter("@idList", sourceIds)
                .Execute();
        }

        /// <summary>
        /// Rebuilds Failures, Errors, Exceptions and AnalysisFailures from the Exceptions table.
        /// Rows are counted per source, category and activity, PIVOT turns the three categories
        /// into columns, and the outer query sums them per source. For example, two Analysis
        /// failures, one other failure and three errors store Failures 3, Errors 3, Exceptions 0
        /// and AnalysisFailures 2. Listed sources with no exception rows are reset to 0 through the
        /// LEFT JOIN.
        /// </summary>
        public void SynchronizeExceptionCounters(IEnumerable<int> sourceIds)
        {
            if (sourceIds.IsNullOrEmpty())
            {
                return;
            }

            const string query = @"
;WITH 
XmlSources ( [SourceId] )
AS (
	SELECT [Value] AS [SourceId]
    FROM @idList
)
,SourceCounts ( [SourceId], [Failures], [Errors], [Exceptions], [AnalysisFailures] ) AS
(
	SELECT SourceId
		   ,SUM(Failure) AS [Failures]
		   ,SUM(Error) as [Errors]
		   ,SUM(Exception) as [Exceptions]
		   ,SUM(CASE WHEN Activity='Analysis' THEN Failure ELSE 0 END) AS [AnalysisFailures]
	FROM
	(
		SELECT e.[SourceId], e.[Category], e.[Activity], COUNT(*) AS Total
		FROM [dbo].[Exceptions] e
            JOIN XmlSources XS ON e.[SourceId] = XS.[SourceId]
		GROUP BY e.[SourceId], e.[Category], e.[Activity]
	) as s
	PIVOT
	(
		SUM(Total) FOR Category IN ([Failure], [Error], [Exception])
	) as pvt
	GROUP BY SourceId
)
UPDATE S
SET S.[Failures] = COALESCE(SC.[Failures], 0)
   ,S.[Errors] = COALESCE(SC.[Errors], 0)
   ,S.[Exceptions] = COALESCE(SC.[Exceptions], 0)
   ,S.[AnalysisFailures] = COALESCE(SC.[AnalysisFailures], 0)
FROM Sources S 
    JOIN XmlSources XS ON S.[Id] = XS.[SourceId]
	LEFT OUTER JOIN SourceCounts SC ON S.[Id] = SC.[SourceId]
";
            this.Qex
                .ReturnsNothing()
                .WithText(query)
                .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                .AddIntListParameter("@idList", sourceIds)
                .Execute();
        }

        /// <summary>
        /// Exported counts exported ExportItems of the source's items, and ExportedSize sums their
        /// NativeFileSize. ExportErrors is the summed ErrorCount plus 1 when any item remains
        /// unexported in an export whose state is FinalizationComplete, so an ErrorCount total of 4
        /// with two such items stores 5. The RIGHT OUTER JOIN gives every listed id a row in
        /// ExportedCounts; the WHERE clause in ExportFailures removes sources without such failures
        /// there, and COALESCE turns their missing value into 0.
        /// </summary>
        public void SynchronizeExportCounters(IEnumerable<int> sourceIds)
        {
            string query = $@"
;WITH 
XmlSources ( [SourceId] )
AS (
	SELECT [Value] AS [SourceId]
    FROM @idList
)
,ExportedCounts ( [SourceId], [Exported], [ExportedSize])
AS (
	SELECT XmlSources.[SourceId]
		  ,COUNT(i.Id) AS [Exported]
		  ,SUM(ei.[NativeFileSize]) AS [ExportedSize]
	FROM ExportItems ei WITH(NOLOCK)
	    JOIN InventoryItems i WITH(NOLOCK) ON ei.InventoryItemID = i.Id AND ei.IsExported = 1
	    RIGHT OUTER JOIN XmlSources ON i.[SourceId] = XmlSources.[SourceId]
	GROUP BY XmlSources.SourceId
)
,ExportErrors ( [SourceId], [ExportErrors] )
AS (
	SELECT XmlSources.[SourceId]
		  ,SUM(ei.[ErrorCount]) AS [ExportErrors]
	FROM ExportItems ei WITH(NOLOCK)
	    JOIN InventoryItems i WITH(NOLOCK) ON ei.InventoryItemID = i.Id
	    RIGHT OUTER JOIN XmlSources ON i.[SourceId] = XmlSources.[SourceId]
	GROUP BY XmlSources.SourceId
)
,ExportFailures ( [SourceId], [ExportFailures] )
AS (
	SELECT XmlSources.[SourceId]
		  ,COUNT(i.[Id]) AS [ExportFailures]
	FROM ExportItems ei WITH(NOLOCK)
	    JOIN InventoryItems i WITH(NOLOCK) ON ei.InventoryItemID = i.Id
		JOIN Exports e WITH(NOLOCK) ON ei.ExportID = e.ID
	    RIGHT OUTER JOIN XmlSources ON i.[SourceId] = XmlSources.[SourceId]
	WHERE e.State = '{ExportState.FinalizationComplete}'
	  AND ei.IsExported = 0
	GROUP BY XmlSources.SourceId
)
UPDATE S
SET S.[Exported] = COALESCE(EC.[Exported], 0)
   ,S.[ExportedSize] = COALESCE(EC.[ExportedSize], 0)
   ,S.[ExportErrors] = COALESCE(EE.[ExportErrors], 0) + CASE WHEN COALESCE(EF.[ExportFailures], 0) > 0 THEN 1 ELSE 0 END
FROM Sources S JOIN ExportedCounts EC ON S.Id = EC.SourceId
	LEFT OUTER JOIN ExportErrors EE ON EC.SourceId = EE.SourceId
	LEFT OUTER JOIN ExportFailures EF ON EF.SourceId = EE.SourceId
";
            // As in SynchronizeAnalysisCounters, an empty list returns before any command is sent.
            if (sourceIds.IsNullOrEmpty())
            {
                return;
            }

            this.Qex
                .ReturnsNothing()
                .WithText(query)
                .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                .AddIntListParameter("@idList", sourceIds)
                .Execute();
        }

        /// <summary>
        /// FilterExclusions sums FamilyCount and FamilySize over items with IsFilteredFamily = 0.
        /// Nisted counts Nist = 1 items and sums their Size. FileTypeExclusions sums the same
        /// family values, but only for items whose FileType has a FileTypeFilter definition with
        /// IncludeItems = 0. The inner JOIN in that CTE drops sources with no match, and the
        /// update's LEFT JOIN plus COALESCE then stores 0 for them.
        /// </summary>
        public void SynchronizeFilterCounters(IEnumerable<int> sourceIds)
        {
            if (sourceIds.IsNullOrEmpty())
            {
                return;
            }

            const string query = @"
;WITH 
XmlSources ( [SourceId] )AS 
(
	SELECT [Value] AS [SourceId]
    FROM @idList
)
,SourceCounts ( [SourceId], [FilterExclusions], [FilterExclusionsSize] ) AS
(
	SELECT XmlSources.[SourceId], SUM(i.[FamilyCount]), SUM(i.[FamilySize])
	FROM XmlSources 
		LEFT OUTER JOIN [dbo].[InventoryItems] i WITH(NOLOCK) ON i.[SourceId] = XmlSources.[SourceId] AND i.[IsFilteredFamily] = 0
	GROUP BY XmlSources.[SourceId]
)
,NistCounts ( [SourceId], [Nisted], [NistedSize] ) AS
(
	SELECT XmlSources.[SourceId], COUNT(i.[Id]), SUM(i.[Size])
	FROM XmlSources
		LEFT OUTER JOIN [dbo].[InventoryItems] i WITH(NOLOCK) ON i.[SourceId] = XmlSources.[SourceId] AND i.[Nist] = 1
	GROUP BY XmlSources.[SourceId]

)
,FileTypeCounts ( [SourceId], [FileTypeExclusions], [FileTypeExclusionsSize] ) AS
(
	SELECT XmlSources.[SourceId], SUM(i.[FamilyCount]), SUM(i.[FamilySize])
	FROM XmlSources
		LEFT OUTER JOIN [dbo].[InventoryItems] i WITH(NOLOCK) ON i.[SourceId] = XmlSources.[SourceId] AND I.[IsFilteredFamily] = 0
		JOIN FilterDefinitions fd ON fd.FilterType IN ( 'FileTypeFilter' ) AND fd.ValueID = i.FileType AND fd.IncludeItems = 0
	GROUP BY XmlSources.[SourceId]
)
UPDATE S
SET S.[FilterExclusions] = COALESCE(SC.[FilterExclusions], 0)
   ,S.[FilterExclusionsSize] = COALESCE(SC.[FilterExclusionsSize], 0)
   ,S.[Nisted] = COALESCE(N.[Nisted], 0)
   ,S.[NistedSize] = COALESCE(N.[NistedSize], 0)
   ,S.[FileTypeExclusions] = COALESCE(FC.[FileTypeExclusions], 0)
   ,S.[FileTypeExclusionsSize] = COALESCE(FC.[FileTypeExclusionsSize], 0)
FROM Sources S JOIN SourceCounts SC ON S.Id = SC.SourceId
	LEFT OUTER JOIN NistCounts N ON SC.SourceId = N.SourceId
	LEFT OUTER JOIN FileTypeCounts FC ON SC.SourceId = FC.SourceId
";
            this.Qex
                .ReturnsNothing()
                .WithText(query)
                .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                .AddIntListParameter("@idList", sourceIds)
                .Execute();
        }

        /// <summary>
        /// Inventoried and InventorySize come from level-0 items only. Failures is recounted as all
        /// Exceptions rows in the Failure category for the source, across every activity, which is
        /// the same quantity SynchronizeExceptionCounters stores. A source without failures gets no
        /// InventoryFailures row and is set to 0.
        /// </summary>
        public void SynchronizeInventoryCounters(IEnumerable<int> sourceIds)
        {
            if (sourceIds.IsNullOrEmpty())
            {
                return;
            }

            const string query = @"
;WITH 
XmlSources ( [SourceId] )
AS (
	SELECT [Value] AS [SourceId]
    FROM @idList
)
,SourceCounts ( [SourceId], [Inventoried], [InventorySize] )
AS (
	SELECT XmlSources.[SourceId]
		,COUNT(i.Id) AS [Inventoried]
		,SUM(i.[Size]) AS [InventorySize]
	FROM XmlSources 
		LEFT OUTER JOIN [dbo].[InventoryItems] i WITH(NOLOCK) ON i.[SourceId] = XmlSources.[SourceId] AND i.[Lvl] = 0
	GROUP BY XmlSources.SourceId
)
,InventoryFailures ( [SourceId], [Failures] )
AS (
	SELECT XS.[SourceId]
		   ,COUNT(*) AS [InventoryFailures]
	FROM XmlSources XS
        JOIN [dbo].[Exceptions] e WITH(NOLOCK) ON e.[SourceId] = XS.[SourceId] AND e.[Category] = 'Failure'
	GROUP BY XS.SourceId
)
UPDATE S
SET S.[Inventoried] = COALESCE(SC.[Inventoried], 0)
   ,S.[InventorySize] = COALESCE(SC.[InventorySize], 0)
   ,S.[Failures] = COALESCE(INVF.[Failures], 0)
FROM Sources S JOIN SourceCounts SC ON S.Id = SC.SourceId
	LEFT OUTER JOIN InventoryFailures INVF ON S.Id = INVF.SourceId
";
            this.Qex
                .ReturnsNothing()
                .WithText(query)
                .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                .AddIntListParameter("@idList", sourceIds)
                .Execute();
        }

        /// <summary>
        /// Sets SourceState to InventoryCompleted when InventoryState is Completed, when the stored
        /// Failures value is above 0, or when any item is left unexported in an export at
        /// FinalizationComplete; otherwise it sets Analyzed. Because it reads the stored Failures,
        /// running SynchronizeExceptionCounters or SynchronizeInventoryCounters first keeps the
        /// result current.
        /// </summary>
        public void SyncSourceState(IEnumerable<int> sourceIds)
        {
            string query = $@"
;WITH 
XmlSources ( [SourceId] )
AS (
	SELECT [Value] AS [SourceId]
    FROM @idList
),
FailedExport ( [SourceId] ) 
AS (
	SELECT DISTINCT ii.SourceId
	FROM Exports e
	JOIN ExportItems ei ON ei.ExportID = e.ID AND ei.IsExported = 0
	JOIN InventoryItems ii ON ii.Id = ei.InventoryItemID
	JOIN XmlSources xs ON xs.SourceId = ii.SourceId
	WHERE e.[State] = '{ExportState.FinalizationComplete}'
)
UPDATE s
SET s.[SourceState] = 
	CASE WHEN s.InventoryState = '{InventoryState.Completed}' OR s.Failures > 0 OR fe.SourceId IS NOT NULL THEN '{SourceState.InventoryCompleted}' 
	ELSE '{SourceState.Analyzed}'
	END
FROM Sources s 
JOIN XmlSources xs on xs.SourceId = s.Id
LEFT JOIN FailedExport fe ON s.Id = fe.SourceId
";
            // The interpolated query text is built first, but an empty id list returns before
            // anything is executed.
            if (sourceIds.IsNullOrEmpty())
            {
                return;
            }

            this.Qex
                .ReturnsNothing()
                .WithText(query)
                .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                .AddIntListParameter("@idList", sourceIds)
                .Execute();
        }

        /// <summary>
        /// Moves every listed source to the new import session in one UPDATE, with the ids written
        /// as integer text; an empty input does nothing.
        /// </summary>
        public void UpdateImportSetId(IEnumerable<int> sourceIds, int newImportSetId)
        {
            if (sourceIds.IsNullOrEmpty())
            {
                return;
            }

            string updateQuery = $@"
UPDATE [dbo].[Sources]
SET [ImportSessionId] = @newImportSetId
WHERE [Id] IN ({string.Join(",", sourceIds.Select(x => x.ToString()))})
";
            this.Qex
                .ReturnsNothing()
                .WithText(updateQuery)
                .AddIntParameter("@newImportSetId", newImportSetId)
                .Execute();
        }

        /// <summary>
        /// Updates only Label, Type, Input and Description, with Type stored by enum name;
        /// counters, states and the remaining columns are left as they are.
        /// </summary>
        public void UpdateSourceFields(Source sourceToUpate)
        {
            const string command =
                @"
UPDATE [dbo].[Sources]
SET [Label] = @label, [Type] = @type, [Input] = @input, [Description] = @description
WHERE [Id] = @sourceId
";
            this.Qex
                .ReturnsNothing()
                .WithText(command)
                .AddIntParameter("@sourceId", sourceToUpate.Id)
                .AddStringParameter("@label", sourceToUpate.Label)
                .AddStringParameter("@type", sourceToUpate.Type.ToString())
                .AddStringParameter("@input", sourceToUpate.Input)
                .AddStringParameter("@description", sourceToUpate.Description)
                .Execute();
        }

        /// <summary>
        /// Maps a row from the inserts' OUTPUT clause. The three states and InventoryFailureMessage
        /// are set from the same constants the insert wrote instead of being read back.
        /// </summary>
        private static Source ParseAddedSource(DbDataReader r)
        {
            return new Source
            {
                Id = r.GetInt32("Id"),
                Label = r.GetString("Label"),
                Type = r.GetEnumFromString<SourceType>("Type"),
                Creator = r.GetString("Creator"),
                InventoryCstdnId = r.GetInt32("InventoryCstdnId"),
                Input = r.GetString("Input"),
                Description = r.GetString("Description"),
                ImportSessionId = r.GetInt32("ImportSessionId"),
                Created = r.GetDateTime("Created"),
                InventoryFailureMessage = string.Empty,
                AnalysisState = AnalysisState.NotStarted,
                SourceState = SourceState.NotStarted,
                InventoryState = InventoryState.NotStarted,
                UfdrPhoneNumbers = r.GetString("UfdrPhoneNumbers")
            };
        }

        /// <summary>
        /// Maps a full Sources row by column name, so the column order of SELECT * does not matter,
        /// but every named column must be present. State columns are parsed from their stored enum
        /// names, and the size columns are read as 64-bit values.
        /// </summary>
        private Source ParseSource(DbDataReader r)
        {
            return new Source
            {
                Id = r.GetInt32("Id"),
                Type = r.GetEnumFromString<SourceType>("Type"),
                Input = r.GetString("Input"),
                Label = r.GetString("Label"),
                Description = r.GetString("Description"),
                InventoryState = r.GetEnumFromString<InventoryState>("InventoryState"),
                InventoryCstdnId = r.GetInt32("InventoryCstdnId"),
                Inventoried = r.GetInt32("Inventoried"),
                InventorySize = r.GetInt64("InventorySize"),
                InventoryFailureMessage = r.GetString("InventoryFailureMessage"),
                AnalysisState = r.GetEnumFromString<AnalysisState>("AnalysisState"),
                Analyzed = r.GetInt32("Analyzed"),
                AnalysisYield = r.GetInt32("AnalysisYield"),
                AnalysisYieldSize = r.GetInt64("AnalysisYieldSize"),
                Duplicates = r.GetInt32("Duplicates"),
                DuplicatesSize = r.GetInt64("DuplicatesSize"),
                Nisted = r.GetInt32("Nisted"),
                NistedSize = r.GetInt64("NistedSize"),
                Mailstores = r.GetInt32("Mailstores"),
                Archives = r.GetInt32("Archives"),
                ArchiveFiles = r.GetInt32("ArchiveFiles"),
                Emails = r.GetInt32("Emails"),
                EmailAttachments = r.GetInt32("EmailAttachments"),
                Created = r.GetDateTime("Created"),
                Creator = r.GetString("Creator"),
                CustomFileHashes = r.GetInt32("CustomFileHashes"),
                ImportSessionId = r.GetInt32("ImportSessionId"),
                ExcludedFolders = r.GetString("ExcludedFolders"),
                ForensicImages = r.GetInt32("ForensicImages"),
                ForensicImageAttachments = r.GetInt32("ForensicImageAttachments"),
                AnalysisFailures = r.GetInt32("AnalysisFailures"),
                Exceptions = r.GetInt32("Exceptions"),
                Errors = r.GetInt32("Errors"),
                Failures = r.GetInt32("Failures"),
                Count = r.GetInt32("Count"),
                Size = r.GetInt64("Size"),
                FamilyCount = r.GetInt32("FamilyCount"),
                FamilySize = r.GetInt64("FamilySize"),
                FilterExclusions = r.GetInt32("FilterExclusions"),
                FilterExclusionsSize = r.GetInt64("FilterExclusionsSize"),
                FileTypeExclusions = r.GetInt32("FileTypeExclusions"),
                FileTypeExclusionsSize = r.GetInt64("FileTypeExclusionsSize"),
                Exported = r.GetInt32("Exported"),
                ExportedSize = r.GetInt64("ExportedSize"),
                ExportErrors = r.GetInt32("ExportErrors"),
                SourceState = r.GetEnumFromString<SourceState>("SourceState")
            };
        }

        private string SourceToInsertValues(
            Source s,
            IList<DbParameter> parameters,
            int currentIndex)
        {
            // The suffix keeps parameter names unique when several tuples share one command in
            // AddSources.
            string paraSuffix = currentIndex.ToString();

            var toReturn =
                $"(@label{paraSuffix},'{s.Type.ToString()}',@creator{paraSuffix},{s.InventoryCstdnId},@input{paraSuffix},@desc{paraSuffix},{s.ImportSessionId}," +
                $"'','{AnalysisState.NotStarted.ToString()}','{SourceState.NotStarted.ToString()}','{InventoryState.NotStarted.ToString()}',@excludedFolders{paraSuffix},@ufdrPhoneNumbers{paraSuffix})";

            // inventory failure message is an empty string for a new source

            parameters.Add(DataUtil.CreateStringSqlParameter("@label" + paraSuffix, s.Label));
            parameters.Add(DataUtil.CreateStringSqlParameter("@creator" + paraSuffix, s.Creator));
            parameters.Add(DataUtil.CreateStringSqlParameter("@input" + paraSuffix, s.Input));
            parameters.Add(DataUtil.CreateStringSqlParameter("@desc" + paraSuffix, s.Description));
            parameters.Add(DataUtil.CreateStringSqlParameter("@excludedFolders" + paraSuffix, s.ExcludedFolders));
            parameters.Add(DataUtil.CreateStringSqlParameter("@ufdrPhoneNumbers" + paraSuffix, s.UfdrPhoneNumbers));

            return toReturn;
        }

        /// <summary>
        /// Reads a source's UFDR data together with its custodian's name through an inner join, so
        /// a source whose custodian row is missing yields no row.
        /// </summary>
        public SourceUfdrData GetSourceUfdrData(int sourceId)
        {
            string query = @"
SELECT s.[id] SourceId, s.[UfdrPhoneNumbers], c.[Name] CustodianName
FROM [dbo].[Sources] s
JOIN [dbo].[Custodians] c ON c.Id = s.InventoryCstdnId
WHERE s.[Id] = @sourceId";

            var result = this.Qex
                .ReturnsScalar(ParseSourceUfdrData)
                .WithText(query)
                .AddIntParameter("@sourceId", sourceId)
                .Execute();

            return result;
        }

        /// <summary>
        /// The stored numbers are semicolon-separated, and RemoveEmptyEntries drops empty pieces:
        /// "x;;y;" becomes two entries, x and y.
        /// </summary>
        private SourceUfdrData ParseSourceUfdrData(DbDataReader reader)
        {
            return new SourceUfdrData
            {
                SourceId = reader.GetInt32("SourceId"),
                UfdrPhoneNumbers = reader.GetString("UfdrPhoneNumbers").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries),
                CustodianName = reader.GetString("CustodianName")
            };
        }
    }
}
