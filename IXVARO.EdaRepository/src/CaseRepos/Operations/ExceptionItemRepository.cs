using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using Microsoft.Data.SqlClient;
using System.Text;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    internal sealed class ExceptionItemRepository : IExceptionItemRepository
    {
        /*#######################################################################################
         *
         *      Declarations
         *      
        #########################################################################################*/
        enum RequestType
        {
            Get,
            Count,
            GroupCount, 
            Exists
        }
        const string ExceptionItemAliasedColumns = "ei.[Id], ei.[SourceId], ei.[AgentInstanceId], ei.[InventoryId], " +
                                                   "ei.[ExceptionType], ei.[FileRef], ei.[Message], ei.[Detail], " +
                                                   "ei.[Created], ei.[Activity], ei.[Category], ei.[ReviewId], " +
                                                   "ei.[Config], [ProcSessId], [ExcludeItem]";

        /// <summary>
        /// The Query Executor used for method calls.
        /// </summary>
        private readonly QueryExecutor Qex;

        /// <summary />
        internal ExceptionItemRepository(QueryExecutor qex) { this.Qex = qex; }

        /*#######################################################################################
         *
         *      Method Definitions
         *      
        #########################################################################################*/
        /// <summary>
        /// Adds a list of exceptions to the database
        /// </summary>
        /// <param name="items">The collection of exceptions to add</param>
        /// <param name="incrementSourceCounters">If true, the list of source exceptions will be inserted as a batch.  If false, it is expected that the Source Counter columns will be updated 
        /// via a different method.</param>
        public void AddExceptions(IEnumerable<ExceptionItem> items, bool incrementSourceCounters)
        {
            if (items.IsNullOrEmpty())
            {
                return;
            }

            Int32? getIntValue(Int32? intValue) => intValue == 0 ? null : intValue;

            var nonQuery = this.Qex.ReturnsNothing();
            var index = 0;
            var sb = new StringBuilder();

            // Add the SQL which will add each exception object to the database
            foreach (var item in items)
            {
                var currentIndex = index.ToString();

                nonQuery.AddIntNullableParameter("@SourceId" + currentIndex, getIntValue(item.SourceId))
                        .AddIntNullableParameter("@AgentInstanceId" + currentIndex, getIntValue(item.AgentInstanceId))
                        .AddIntNullableParameter("@InventoryId" + currentIndex, getIntValue(item.InventoryId))
                        .AddStringParameter("@Activity" + currentIndex, item.Activity.ToString())
                        .AddStringParameter("@Category" + currentIndex, item.Category.ToString())
                        .AddStringParameter("@ExceptionType" + currentIndex, item.ExceptionType.ToString())
                        .AddStringParameter("@FileRef" + currentIndex, item.FileRef ?? "")
                        .AddStringParameter("@Message" + currentIndex, item.Message ?? "")
                        .AddStringParameter("@Detail" + currentIndex, item.Detail ?? "")
                        .AddIntNullableParameter("@ReviewId" + currentIndex, getIntValue(item.ReviewId))
                        .AddStringNullableParameter("@Config" + currentIndex, item.Config)
                        .AddIntParameter("@ProcSessId" + currentIndex, item.ProcSessId);


                sb.AppendFormat
                (@"
;INSERT INTO [dbo].[Exceptions] 
(  
    [SourceId], [AgentInstanceId], [InventoryId], 
    [Activity], [Category], [ExceptionType], 
    [FileRef], [Message], [Detail], [ReviewId],
    [Config], [ProcSessId]
)
VALUES 
( 
    @SourceId{0}, @AgentInstanceId{0}, @InventoryId{0}, 
    @Activity{0}, @Category{0}, @ExceptionType{0}, 
    @FileRef{0}, @Message{0}, @Detail{0}, @ReviewId{0},
    @Config{0}, @ProcSessId{0}
)
", index);
                index++;
            }

            if (incrementSourceCounters)
            {
                sb.AppendLine(this.GetCountIncrementorSql(items));
            }

            var sql = sb.ToString();
            nonQuery.WithText(sql).Execute();
        }

        /// <summary>
        /// Adds an inventory exception to the database
        /// </summary>
        /// <param name="sourceId">The Inventory Source Id</param>
        /// <param name="agentInstanceId">The Agent Instance Id</param>
        /// <param name="category">The Exception Category</param>
        /// <param name="exceptionType">The Exception Type</param>
        /// <param name="fileRef">The File Reference</param>
        /// <param name="message">The message associated with the exception</param>
        /// <param name="detail">The exception detail</param>
        /// <param name="procSessId">The process session id</param>
        public void AddInventoryException(Int32 sourceId, Int32 agentInstanceId, EdaExceptionCategory category, EdaExceptionType exceptionType, String fileRef, String message, String detail, Int32 procSessId)
        {
            var exceptionItem = new ExceptionItem
            {
                SourceId = sourceId,
                AgentInstanceId = agentInstanceId,
                InventoryId = 0,
                Category = category,
                Activity = Activities.Inventory,
                ExceptionType = exceptionType,
                FileRef = fileRef,
                Message = message,
                Detail = detail,
                ProcSessId = procSessId
            };

            // Inventory exceptions do not have an inventory id, so we do not have a file to join our counter INSERT statements against
            // We'll have to go the old-fashioned route of increasing the counters for the sources
            this.AddExceptions(new[] { exceptionItem }, false);
            if (exceptionItem.Category != EdaExceptionCategory.Analysis)
            {
                var sql = this.GetCountIncrementorSql(new[] { exceptionItem });

                this.Qex.ReturnsNothing().WithText(sql).Execute();
            }
        }

        /// <summary>
        /// Adds the queue exception to the database
        /// </summary>
        /// <param name="agentInstanceId">The agent instance id</param>
        /// <param name="inventoryIds">The collection of inventory ids</param>
        /// <param name="activity">The Exception Activity</param>
        /// <param name="category">The Exception Category</param>
        /// <param name="type">The Exception Type</param>
        /// <param name="ex">The exception</param>
        /// <param name="procSessId">The process session id</param>
        public void AddQueueException(Int32 agentInstanceId, IEnumerable<Int32> inventoryIds, Activities activity,
                                      EdaExceptionCategory category, EdaExceptionType type, Exception ex, int procSessId)
        {
            if (inventoryIds.IsNullOrEmpty())
            {
                return;
            }

            this.Qex.ReturnsNothing()
                    .WithText(@"
INSERT INTO [dbo].[Exceptions] 
(  
    [SourceId], [AgentInstanceId], [InventoryId], 
    [Activity], [Category], [ExceptionType], 
    [FileRef], [Message], [Detail], [ProcSessId]
)
SELECT II.[SourceId], @AgentInstanceId, II.[Id], @Activity, @ExcCategory, @ExcType, 
       D.[Path] + '\' + II.[CompositeName], @ExcMessage, @ExcFullError, @ProcSessId
FROM [dbo].[InventoryItems] II
   JOIN [dbo].[Sources] S ON II.[SourceId] = S.[Id]
   JOIN [dbo].[Directories] D ON II.[DirectoryId] = D.[Id]
   INNER JOIN @inventoryIds ids ON ids.[Value] = II.[Id]
")
.WithTimeout(EdaCaseRepository.LongCommandTimeout)
.AddIntListParameter("@inventoryIds", inventoryIds)
.AddIntParameter("@AgentInstanceId", agentInstanceId)
.AddStringParameter("@Activity", activity.ToString())
.AddStringParameter("@ExcCategory", category.ToString())
.AddStringParameter("@ExcType", type.ToString())
.AddStringParameter("@ExcMessage", ex.Message)
.AddStringParameter("@ExcFullError", ex.ToString())
.AddIntParameter("@ProcSessId", procSessId)
.Execute();
        }

        /// <summary>
        /// Determines if there are any excluded items in the database
        /// </summary>
        /// <returns>True if there are any excluded items, false if otherwise</returns>
        public Boolean AnyExcludedItems()
        {
            const string Sql = 
@"SELECT CASE
                                    WHEN EXISTS (SELECT TOP 1 1 FROM [dbo].[Exceptions]
                                    WHERE [ExcludeItem] = 1) THEN 1
                                ELSE 0
                                END";

            return this.Qex.ReturnsScalar<Int32>().WithText(Sql).Execute() == 1;
        }

        /// <summary>
        /// Determines if any of the filtered exceptions exist in the database.
        /// </summary>
        /// <param name="types">Exception types to filter the exceptions.</param>
        /// <param name="exceptionFilters">List of Exception Filters</param>
        /// <param name="includeFilteredDocuments">Include filtered counts in the request.</param>
        /// <param name="excludeItems">Indicates whether to exclude or include excluded items.</param>
        /// <returns><c>True</c> if the filtered exceptions exist in the database, otherwise <c>false</c>.</returns>
        public Boolean AnyFilteredExceptions(IEnumerable<EdaExceptionType> types, IEnumerable<ExceptionFilter> exceptionFilters, Boolean includeFilteredDocuments, Boolean excludeItems = false)
        {
            const String sqlFormat = "SELECT CASE \r\n" +
                                     "    WHEN EXISTS ({0}\r\n" +
                                     "    ) THEN 1\r\n" +
                                     "ELSE 0\r\n" +
                                     "END";
            var rawSql = this.GetFilteredExceptionsQuery(RequestType.Exists,
                                                         types,
                                                         exceptionFilters,
                                                         includeFilteredDocuments,
                                                         excludeItems);
            var fullSql = String.Format(sqlFormat, rawSql);

            return this.Qex.ReturnsScalar<Int32>().WithText(fullSql).Execute() == 1;
        }

        /// <summary>
        /// Gets the count of the filtered exceptions.
        /// </summary>
        /// <param name="types">Exception types to filter the exceptions.</param>
        /// <param name="exceptionFilters">List of Exception filters.</param>
        /// <param name="includeFilteredDocuments">Include filtered counts in the request.</param>
        /// <param name="excludeItems">Indicates whether to exclude or include excluded items.</param>
        /// <returns>Number of items in the filtered exceptions.</returns>
        public Int32 CountFilteredExceptions(IEnumerable<EdaExceptionType> types, IEnumerable<ExceptionFilter> exceptionFilters, Boolean includeFilteredDocuments, Boolean excludeItems = false)
        {
            var sql = this.GetFilteredExceptionsQuery(RequestType.Count, types, exceptionFilters, includeFilteredDocuments, excludeItems);

            return this.Qex.ReturnsScalar<Int32>().WithText(sql).Execute();
        }

        /// <summary>
        /// Deletes the exceptoin
        /// </summary>
        /// <param name="exceptionId">The exception id</param>
        public void DeleteException(Int32 exceptionId)
        {
            this.Qex.ReturnsNothing()
                    .WithText("DELETE FROM [dbo].[Exceptions] WHERE [Id]=@Id")
                    .AddIntParameter("@Id", exceptionId)
                    .Execute();
        }

        /// <summary>
        /// Deletes the specified exception from the database
        /// </summary>
        /// <param name="inventoryId">The inventory id</param>
        /// <param name="activity">The Exception Activity</param>
        public void DeleteException(Int32 inventoryId, Activities activity)
        {
            this.Qex.ReturnsNothing()
                    .WithText("DELETE FROM [dbo].[Exceptions] WHERE [InventoryId] = @inventoryId AND [Activity] = @activity")
                    .AddIntParameter("@inventoryId", inventoryId)
                    .AddStringParameter("@activity", activity.ToString())
                    .Execute();
        }

        /// <summary>
        /// Deletes exceptions from the database.
        /// </summary>
        /// <param name="exceptionIds">A list of exception Ids to identify which exceptions to delete.</param>
        public void DeleteExceptions(IEnumerable<Int32> exceptionIds)
        {
            this.Qex.ReturnsNothing()
                    .WithText(@"
DELETE e FROM [dbo].[Exceptions] e 
INNER JOIN @exceptionIds ids ON ids.[Value] = e.[Id]
")
                    .AddIntListParameter("@exceptionIds", exceptionIds)
                    .Execute();
        }

        /// <summary>
        /// Deletes exceptions based on inventory item id and exception type
        /// </summary>
        /// <param name="exceptionType">The Exception Type to delete</param>
        /// <param name="inventoryIds">The inventory IDs to filter off</param>
        public void DeleteExceptions(EdaExceptionType exceptionType, IEnumerable<Int32> inventoryIds)
        {
            Action<TransactionQueryExecutor> dtlAction = tex =>
            {
                tex.ReturnsNothing()
                   .WithText(@"
SET NOCOUNT ON
DELETE e 
FROM [dbo].[Exceptions] e
INNER JOIN @inventoryIds ids ON ids.[Value] = e.[InventoryId]
WHERE e.[ExceptionType] = @exceptionType;
")
                   .AddIntListParameter("@inventoryIds", inventoryIds)
                   .AddStringParameter("@exceptionType", exceptionType.ToString())
                   .Execute();
            };

            this.Qex.AsTransaction().Execute(dtlAction, false);
        }

        /// <summary>
        /// Deletes any specified exceptions, returning the number deleted
        /// </summary>
        /// <param name="exceptionTypes">The collection of exception types to delete</param>
        /// <param name="config">The config node</param>
        /// <returns>The number of rows deleted</returns>
        public Int32 DeleteExceptions(ICollection<EdaExceptionType> exceptionTypes, String config)
        {
            const String ConfigWhere = "WHERE EX.[Config] = @config";

            var sql = String.Format
            (@"
DELETE EX
FROM [dbo].[Exceptions] EX
    JOIN @stringList SL ON EX.[ExceptionType] = SL.[Value]
{0}
;
SELECT @@ROWCOUNT
", String.IsNullOrWhiteSpace(config) ? "" : ConfigWhere);

            return exceptionTypes.IsNullOrEmpty() ?
                            0 :
                            this.Qex.ReturnsScalar<Int32>()
                            .WithText(sql)
                            .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                            .AddStringListParameter("@stringList", exceptionTypes.Select(x => x.ToString()))
                            .If(!String.IsNullOrWhiteSpace(config), qex => qex.AddStringParameter("@config", config))
                            .Execute();
        }

        /// <summary>
        /// Deletes any Index-related exceptions, returning the number deleted
        /// </summary>
        /// <param name="exceptionType">The exception type to delete</param>
        /// <param name="activity">The activity of the exception</param>
        /// <param name="indexStorageID">Optional. If provided, this value will be used to identify that indexes are to be deleted.
        /// If this parameter is not provided, this value will be -1, and will be ignored.</param>
        /// <returns>The number of rows deleted</returns>
        /// <remarks>If no value for indexStorageID is provided or if the indexStorageID is -1, then we will delete pull in all the rows
        /// with a NULL value for [Config]</remarks>
        public Int32 DeleteIndexExceptions(EdaExceptionType exceptionType, Activities activity, Int32 indexStorageID)
        {
            var configWhere = indexStorageID > -1 ? "= @IndexStorageIdStr" : "IS NULL";
            var sql =
                $@"
DELETE FROM [dbo].[Exceptions] 
WHERE [ExceptionType]=@ExceptionType 
  AND [Activity] = @Activity 
AND [Config] {configWhere}; 
SELECT @@ROWCOUNT
";
            return this.Qex.ReturnsScalar<Int32>().WithText(sql)
                                                  .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                                                  .AddStringParameter("@ExceptionType", exceptionType.ToString())
                                                  .AddStringParameter("@Activity", activity.ToString())
                                                  .If(indexStorageID > -1, qex => qex.AddStringParameter("@IndexStorageIdStr", indexStorageID.ToString()))
                                                  .Execute();
        }

        /// <summary>
        /// Determines whether an exception of the designated type exists
        /// </summary>
        /// <param name="inventoryItemId">The inventory item id</param>
        /// <param name="exceptionTypes">The exception types</param>
        /// <returns>True if exists, false if not</returns>
        public Boolean DoesInventoryItemHaveExceptionTypes(Int32 inventoryItemId, ICollection<EdaExceptionType> exceptionTypes)
        {
            if (exceptionTypes.IsNullOrEmpty())
            {
                return false;
            }

            return this.Qex.ReturnsScalar<Int32>()
                          .WithText(@"
SELECT CASE WHEN EXISTS (SELECT * FROM [dbo].[Exceptions] EX
                         JOIN @stringList SL ON EX.[ExceptionType] = SL.[Value]
                         WHERE EX.InventoryId = @InventoryId)
            THEN 1
            ELSE 0
        END
")
                          .AddIntParameter("@InventoryId", inventoryItemId)
                          .AddStringListParameter("@stringList", exceptionTypes.Select(x => x.ToString()))
                          .Execute() > 0;
        }

        /// <summary>
        /// Marks a series of exceptions as exluded.
        /// </summary>
        /// <param name="ids">A list of exception Ids to include.</param>
        public void ExcludeItems(IEnumerable<Int32> ids)
        {
            if (ids.IsNullOrEmpty())
            {
                return;
            }

            this.Qex.ReturnsNothing()
                    .WithText(@"UPDATE [dbo].[Exceptions] 
                            SET [ExcludeItem] = 1 
                            FROM [dbo].[Exceptions] E
                            INNER JOIN @ids Ids ON Ids.[Value] = E.[Id]")
                    .AddIntListParameter("@ids", ids)
                    .Execute();
        }

        /// <summary>
        /// Finds a list of item ids in the given inventory ids that have one of the supplied exception types
        /// that indicate the item can be re-processed
        /// </summary>
        /// <param name="inventoryIds">The set of inventory ids to check</param>
        /// <param name="exceptionTypes">The exception types to check for</param>
        /// <returns>List of ids that have exceptions of requested type</returns>
        public ICollection<Int32> FindItemsWithReProcessableExceptions(IEnumerable<Int32> inventoryIds, IEnumerable<EdaExceptionType> exceptionTypes)
        {
            if (inventoryIds.IsNullOrEmpty())
            {
                return Array.Empty<Int32>();
            }

            var listString = string.Join(",", exceptionTypes.Select(x => "'" + x.ToString() + "'"));
            var sql = $@"
SELECT DISTINCT ex.[InventoryId]
FROM [dbo].[Exceptions] ex
INNER JOIN @inventoryIds ids ON ids.[Value] = ex.[InventoryId]
WHERE ex.[ExceptionType] IN ( 
    {listString} 
)
";
            
            return this.Qex.ReturnsCollection<Int32>()
                          .WithText(sql)
                          .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                          .AddIntListParameter("@inventoryIds", inventoryIds)
                          .Execute();
        }

        /// <summary>
        /// Gets the ocr and native conversion exceptions for the item, going ahead and removing them from the database once fetched
        /// </summary>
        /// <param name="inventoryId">The inventory id to filter on</param>
        /// <param name="includeNoContentException">Indicates whether to include no content exceptions</param>
        /// <returns>The relevant item exceptions prior to deleting them</returns>
        public ICollection<OcrExceptionInfo> GetAndDeleteOcrExceptions(Int32 inventoryId, Boolean includeNoContentException)
        {
            OcrExceptionInfo ParseOcrExceptionInfo(DbDataReader r) =>
                new OcrExceptionInfo
                {
                    Id = r.GetInt32("Id"),
                    SourceId = r.GetInt32Nullable("SourceId"),
                    Category = r.GetEnumFromString<EdaExceptionCategory>("Category"),
                    Type = r.GetEnumFromString<EdaExceptionType>("ExceptionType")
                };

            var exceptionTypes = new List<EdaExceptionType>
                                     {
                                         EdaExceptionType.RemoveFromLanguageIdentificationQueue,
                                         EdaExceptionType.KfoOcrFailureWarning,
                                         EdaExceptionType.OcrAnalysisAssertFail
                                     };
            if (includeNoContentException)
            {
                exceptionTypes.Add(EdaExceptionType.NoTextContent);
            }

            var exceptionInfos = this.Qex.ReturnsCollection<OcrExceptionInfo>(ParseOcrExceptionInfo)
                                            .WithText(@"
SELECT e.[Id], e.[SourceId], e.[Category], e.[ExceptionType]
FROM [dbo].[Exceptions] e 
INNER JOIN @exceptionTypes et ON et.[Value] = e.[ExceptionType]
WHERE e.[InventoryId] = @inventoryId 
")
                                            .AddStringListParameter("@exceptionTypes", exceptionTypes.Select(x => x.ToString()))
                                            .AddIntParameter("@inventoryId", inventoryId).Execute();

            if (exceptionInfos.Count == 0)
            {
                return exceptionInfos;
            }

            // And delete the exceptions
            this.DeleteExceptions(exceptionInfos.Select(i => i.Id));

            return exceptionInfos;
        }

        /// <summary>
        /// Gets a checksum representing the current state of the exception item repository.
        /// </summary>
        /// <param name="excludeItems">Optional boolean that indicates whether to exclude excluded items or not (defaulted to <c>false</c>).</param>
        /// <returns>A checksum representing the current state of the exception item repository.</returns>
        public Int64 GetChecksum(Boolean excludeItems = false)
        {
            var whereExcludingItems = excludeItems ? " WHERE [ExcludeItem] <> 1" : String.Empty;
            var sql = $@"
SELECT
(
    (SELECT COUNT(*) FROM [dbo].[Exceptions] WITH (NOLOCK){whereExcludingItems})  + 
    (SELECT MAX([Id]) FROM [dbo].[Exceptions] WITH (NOLOCK){whereExcludingItems})
)
";
            return this.Qex.ReturnsScalar<Int32>(r => r.GetInt32(0,0)).WithText(sql).Execute();
        }

        /// <summary>
        /// Gets the counts of each exception by type from the supplied collection of exception items
        /// </summary>
        /// <param name="exceptionFilter">Filters out the data to the particular item.</param>
        /// <param name="excludeItems">Indicates whether to exclude excluded items or not (defaulted to false).</param>
        /// <returns>List of exception count by exception type</returns>
        public IDictionary<EdaExceptionType, Int32> GetCountsByType(ExceptionFilter exceptionFilter, Boolean excludeItems = false)
        {
            if (exceptionFilter == null)
            {
                exceptionFilter = new ExceptionFilter { FilterType = ExceptionFilterType.NoFilter, };
            }

            var qex = this.Qex.ReturnsCollection<(EdaExceptionType ExceptionType, Int32 ExceptionCount)>(r => (r.GetEnumFromString<EdaExceptionType>("ExceptionType"), r.GetInt32("ExceptionCount")));
            switch (exceptionFilter.FilterType)
            {
                case ExceptionFilterType.Custodian:
                    qex.WithText(this.BuildExceptionFilterValuesQuery(ExceptionFilterType.Custodian, true, excludeItems))
                       .AddIntParameter("@CustodianId", exceptionFilter.FilterValueID);
                    break;
                case ExceptionFilterType.FileType:
                    qex.WithText(this.BuildExceptionFilterValuesQuery(ExceptionFilterType.FileType, true, excludeItems))
                       .AddIntParameter("@FileType", exceptionFilter.FilterValueID);
                    break;
                case ExceptionFilterType.ImportSession:
                    qex.WithText(this.BuildExceptionFilterValuesQuery(ExceptionFilterType.ImportSession, true, excludeItems))
                       .AddIntParameter("@ImportSessionId", exceptionFilter.FilterValueID);
                    break;
                case ExceptionFilterType.Source:
                    qex.WithText(this.BuildExceptionFilterValuesQuery(ExceptionFilterType.Source, true, excludeItems))
                       .AddIntParameter("@SourceId", exceptionFilter.FilterValueID);
                    break;
                case ExceptionFilterType.NoFilter:
                    const String whereExcludeItem = "WHERE E.[ExcludeItem] <> 1";

                    var whereClause = excludeItems ? whereExcludeItem : String.Empty;
                    var sql = $@"
SELECT e.[ExceptionType], COUNT(e.[ExceptionType]) AS [ExceptionCount]
FROM [dbo].[Exceptions] E
{whereClause}
GROUP BY e.[ExceptionType]
ORDER BY e.[ExceptionType]
";
                    qex.WithText(sql);
                    break;
                default:
                    throw new Exception("Unknown Exception Filter Type - [" + exceptionFilter.FilterType + "]");
            }

            return qex.Execute().ToDictionary(x => x.ExceptionType, x => x.ExceptionCount);
        }

        /// <summary>
        /// Gets the counts of each exception by type from the supplied collection of exception items
        /// </summary>
        /// <param name="excludeItems">Indicates whether to exclude excluded items or not (defaulted to false).</param>
        /// <returns>List of exception count by exception type</returns>
        public IDictionary<EdaExceptionType, Int32> GetCountsByType(Boolean excludeItems = false)
        {
            var sql = this.GetFilteredExceptionsQuery(RequestType.GroupCount, includeFilteredDocuments: false, excludeItems: excludeItems);

            var rtnValue = this.Qex.ReturnsCollection<(EdaExceptionType ExceptionType, Int32 ExceptionCount)>(r => (r.GetEnumFromString<EdaExceptionType>("ExceptionType"), r.GetInt32("ExceptionCount")))
                .WithText(sql)
                .Execute();

            return rtnValue.ToDictionary(x => x.ExceptionType, x => x.ExceptionCount);
        }

        /// <summary>
        /// Gets the full list of exception detail data per caption from the database
        /// </summary>
        /// <returns>Returns the full list of exception detail data</returns>
        public ICollection<ExceptionDetailData> GetExceptionDetailData()
        {
            const String Sql = @"
SELECT COUNT(*) AS [MessageCount], e.[ExceptionType], e.[Message], e.[Detail]
FROM [dbo].[Exceptions] AS e
GROUP BY e.[ExceptionType], e.[Message], e.[Detail]
";

            return this.Qex.ReturnsCollection<ExceptionDetailData>(ParseExceptionDetailData)
                          .WithText(Sql).Execute();

            ExceptionDetailData ParseExceptionDetailData(DbDataReader r)
            {
                var exceptionType = r.GetEnumFromString<EdaExceptionType>("ExceptionType");
                return new ExceptionDetailData
                {
                    ExceptionType = exceptionType.ToString(),
                    ExceptionOrder = (Int32)exceptionType,
                    Message = r.GetString("Message"),
                    MessageDetails = r.GetString("Detail").Trim().RemoveUnprintableChars(),
                    MessageCount = r.GetInt32("MessageCount", 0),
                };
            }
        }

        /// <summary>
        /// Gets the full list of unique exception filter values
        /// </summary>
        /// <param name="filterType">The filter value to get the unique values of.</param>
        /// <param name="excludeItems">Indicates whether to exclude excluded items or not (defaulted to false).</param>
        /// <returns>Returns the full list of unique exception filter values</returns>
        public ICollection<ExceptionFilterValue> GetExceptionFilterValues(ExceptionFilterType filterType, Boolean excludeItems = false)
        {
            ExceptionFilterValue ParseExceptionFilterValue(DbDataReader p) =>
                new ExceptionFilterValue(p.GetInt32("FilteredValue"),
                                         p.GetString("filteredValueDescription"),
                                         p.GetInt32("FilteredValueCount"));

            if (filterType == ExceptionFilterType.NoFilter)
            {
                return new List<ExceptionFilterValue>();
            }

            var sql = this.BuildExceptionFilterValuesQuery(filterType, false, excludeItems);

            var filterValues = this.Qex.ReturnsCollection<ExceptionFilterValue>(ParseExceptionFilterValue)
                                     .WithText(sql).Execute();

            // Note - because of schema we need to account for ERROR and FAILURE type exceptions with NULL inventory ids
            // For those grouped by Import Session and Source, I need to go and get these exceptions counts and append them to inventory filtered values
            if (filterType == ExceptionFilterType.Custodian ||
                filterType == ExceptionFilterType.FileType)
            {
                return filterValues;
            }

            if (!this.AnyInventoryErrors(excludeItems))
            {
                return filterValues;
            }

            // Get the exception filter values for sources and session based on the Failures and Errors exceptions
            var failuresErrorsSql = filterType == ExceptionFilterType.ImportSession
                                        ? @"SELECT S.[ImportSessionId] AS [FilteredValue], IMS.[Label] AS [filteredValueDescription], COUNT(S.[ImportSessionId]) AS [FilteredValueCount] 
FROM [dbo].[Exceptions] E
    JOIN [dbo].[Sources] S ON E.[SourceId] = S.[Id]
    JOIN [dbo].[ImportSessions] IMS ON IMS.[Id] = S.[ImportSessionId] 
WHERE E.[ExcludeItem] <> 1 AND E.[InventoryId] IS NULL
GROUP BY S.[ImportSessionId], IMS.[Label]
ORDER BY IMS.[Label]"
                                        : @"SELECT S.[Id] AS [FilteredValue], S.[Label] AS [filteredValueDescription], COUNT(S.[Id]) AS [FilteredValueCount] 
FROM [dbo].[Exceptions] E
     JOIN [dbo].[Sources] S ON S.[Id] = E.[SourceId]
WHERE E.[ExcludeItem] <> 1 AND E.[InventoryId] IS NULL
GROUP BY S.[Id], S.[Label] 
ORDER BY S.[Label]";
            var failuresErrorsFilterValues = this.Qex.ReturnsCollection<ExceptionFilterValue>(ParseExceptionFilterValue)
                                                   .WithText(failuresErrorsSql).Execute();

            if (filterValues.Count == 0)
            {
                return failuresErrorsFilterValues;
            }

            //
            // This handles the rare, but not impossible case in which exceptions of an object could not be assigned an inventory id.
            //
            foreach (var ieFilterValue in failuresErrorsFilterValues)
            {
                var existingFilterValue = filterValues.FirstOrDefault(e => e.FilterValueId == ieFilterValue.FilterValueId);
                if (existingFilterValue == null)
                {
                    filterValues.Add(ieFilterValue);
                }
                else
                {
                    existingFilterValue.FilterValueCount += ieFilterValue.FilterValueCount;
                }
            }

            return filterValues;
        }

        /// <summary>
        /// Determines whether any inventory error exceptions exist in the database
        /// </summary>
        /// <param name="excludeItems">Indicates whether to exclude excluded items or not.</param>
        /// <returns>True if at least one inventory error exception exists, false otherwise</returns>
        private Boolean AnyInventoryErrors(Boolean excludeItems)
        {
            var andExcludeItem = excludeItems ? "AND [ExcludeItem] <> 1" : String.Empty;
            var sql = $"SELECT COUNT([ExceptionType]) FROM [dbo].[Exceptions] WHERE [ExceptionType] = '{EdaExceptionType.CollectionSummary}' {andExcludeItem}";

            return this.Qex.ReturnsScalar<Int32>().WithText(sql).Execute() >= 1;
        }

        /// <summary>
        /// Gets the exception item with the specified inventory id and exception type, going ahead and updating the exception string to a string list
        /// </summary>
        /// <param name="inventoryId">The inventory id to filter on</param>
        /// <param name="exceptionType">The exception type to filter on</param>
        /// <returns>The exception Item with the specified inventory id and type, or null if the exception doesnt exist</returns>
        public ExceptionItem GetExceptionItem(Int32 inventoryId, EdaExceptionType exceptionType)
        {
            return this.Qex.ReturnsScalar(ParseExceptionItem)
                          .WithText(@"
SELECT ei.[Id], ei.[SourceId], ei.[AgentInstanceId], ei.[InventoryId], ei.[ExceptionType], ei.[FileRef], ei.[Message], ei.[Detail], ei.[Created], ei.[Activity], ei.[Category], ei.[ReviewId], ei.[Config], [ProcSessId], [ExcludeItem]
FROM [dbo].[Exceptions] AS ei
WHERE ei.[InventoryId] = @inventoryId AND [ExceptionType] = @exceptionType
")
                          .AddIntParameter("@inventoryId", inventoryId)
                          .AddStringParameter("@exceptionType", exceptionType.ToString())
                          .Execute();
        }

        /// <summary>
        /// Gets a filtered collection of Exception Items.
        /// </summary>
        /// <param name="exceptionItemIds">A list of exception Ids to get.</param>
        /// <returns>A list of exception items filtered by Id.</returns>
        public ICollection<ExceptionItem> GetExceptionItems(IEnumerable<Int32> exceptionItemIds)
        {
            return this.Qex.ReturnsCollection<ExceptionItem>(ParseExceptionItem)
                                .WithText(@"
SELECT ei.[Id], ei.[SourceId], ei.[AgentInstanceId], ei.[InventoryId], ei.[ExceptionType], ei.[FileRef], ei.[Message], ei.[Detail], ei.[Created], ei.[Activity], ei.[Category], ei.[ReviewId], ei.[Config], [ProcSessId], [ExcludeItem]
FROM [dbo].[Exceptions] AS ei
INNER JOIN @exceptionIds ids ON ids.[Value] = ei.[Id]
")
                                .AddIntListParameter("@exceptionIds", exceptionItemIds)
                                .Execute();
        }

        /// <summary>
        /// Gets a list of exceptions that exclude items.
        /// </summary>
        /// <returns>A list of exceptions that exclude items.</returns>
        public ICollection<ExceptionItem> GetExcludedExceptionItems()
        {
            return this.Qex.ReturnsCollection<ExceptionItem>(ParseExceptionItem)
                                .WithText(@"SELECT ei.[Id], ei.[SourceId], ei.[AgentInstanceId], ei.[InventoryId], ei.[ExceptionType], ei.[FileRef], ei.[Message], ei.[Detail], ei.[Created], ei.[Activity], ei.[Category], ei.[ReviewId], ei.[Config], [ProcSessId], [ExcludeItem] FROM [dbo].[Exceptions] AS ei WHERE ei.[ExcludeItem] = 1")
                                .Execute();
        }

        /// <summary>
        /// Gets a list of filtered exceptions.
        /// </summary>
        /// <param name="types">Optional exception types to filter the exceptions.</param>
        /// <param name="exceptionFilters">List of optional Exception Filters</param>
        /// <param name="includeFilteredDocuments">Include filtered counts in the request.</param>
        /// <param name="excludeItems">Optional indicator to exclude or include excluded items.</param>
        /// <returns>All items in the database for the filtered exceptions based on provided parameters.</returns>
        public ICollection<ExceptionItem> GetFilteredExceptions(IEnumerable<EdaExceptionType> types, IEnumerable<ExceptionFilter> exceptionFilters, Boolean includeFilteredDocuments, Boolean excludeItems = false)
        {
            var sql = this.GetFilteredExceptionsQuery(RequestType.Get, types, exceptionFilters, includeFilteredDocuments, excludeItems) +
                        " ORDER BY ei.[Id]";

            return this.Qex.ReturnsCollection<ExceptionItem>(ParseExceptionItem)
                                .WithText(sql)
                                .Execute().ToList();
        }

        /// <summary>
        /// Gets a paged list of filtered exceptions.
        /// </summary>
        /// <param name="lastReturnedId">The last returned row id.</param>
        /// <param name="pageSize">The maximum number of rows to return.</param>
        /// <param name="types">Optional exception types to filter the exceptions.</param>
        /// <param name="exceptionFilters">List of optional Exception Filters</param>
        /// <param name="includeFilteredDocuments">Include filtered counts in the request.</param>
        /// <param name="excludeItems">Optional indicator to exclude or include excluded items.</param>
        /// <returns>All items in the database for the filtered exceptions based on provided parameters.</returns>
        public ICollection<ExceptionItem> GetFilteredExceptions(Int32 lastReturnedId, Int32 pageSize, IEnumerable<EdaExceptionType> types,  IEnumerable<ExceptionFilter> exceptionFilters,  Boolean includeFilteredDocuments, Boolean excludeItems = false)
        {
            var sql = this.GetFilteredExceptionsQuery(RequestType.Get, types, exceptionFilters, includeFilteredDocuments, excludeItems);
            
            var whereOrAnd = sql.Contains("WHERE") ? "AND" : "WHERE";
            sql = sql.Insert(7, $"TOP({pageSize}) ") +
                  $" {whereOrAnd} ei.[Id] > @lastReturnedId ORDER BY ei.[Id]";

            return this.Qex.ReturnsCollection<ExceptionItem>(ParseExceptionItem)
                                .AddIntParameter("@lastReturnedId", lastReturnedId)
                                .WithEstimatedNumberReturnedRows(pageSize)
                                .WithText(sql)
                                .Execute().ToList();
        }

        /// <summary>
        /// Gets the last id of the filtered exceptions.
        /// </summary>
        /// <param name="types">Exception types to filter the exceptions.</param>
        /// <param name="exceptionFilters">List of optional Exception Filters</param>
        /// <param name="includeFilteredDocuments">Include filtered counts in the request.</param>
        /// <param name="excludeItems">Indicates whether to exclude or include excluded items.</param>
        /// <returns>The last id of the filtered exceptions.</returns>
        public Int32 GetFilteredLastExceptionId(IEnumerable<EdaExceptionType> types, IEnumerable<ExceptionFilter> exceptionFilters, Boolean includeFilteredDocuments, Boolean excludeItems = false)
        {
            var sql = this.GetFilteredExceptionsQuery(RequestType.Get, types, exceptionFilters, includeFilteredDocuments, excludeItems);
            sql = sql.Insert(7, "TOP(1) ") + " ORDER BY ei.[Id] DESC";

            return this.Qex.ReturnsScalar<Int32>(r => r.GetInt32(0,0)).WithText(sql).Execute();
        }

        /// <summary>
        /// Gets the inventory item IDs who have an exception of the given type in the summary table
        /// </summary>
        /// <param name="exceptionType">The exception type to get items for</param>
        /// <returns>A set of inventory item IDs in the exception repositorty with the matching exception</returns>
        public ICollection<Int32> GetInventoryIDsForExceptionType(EdaExceptionType exceptionType)
        {
            return this.Qex.ReturnsCollection(r => r.GetInt32("InventoryId", 0))
                          .WithText(@"
SELECT [InventoryId]
FROM [dbo].[Exceptions]
WHERE [ExceptionType] = @exceptionType AND [InventoryId] IS NOT NULL
")
                          .AddStringParameter("@exceptionType", exceptionType.ToString())
                          .Execute();
        }

        /// <summary>
        /// Returns a filtered list of exception items for the exception dashboard.
        /// </summary>
        /// <param name="exceptionTypes">List of the exception types</param>
        /// <param name="filter">The filter</param>
        /// <param name="pageNumber">The page number</param>
        /// <param name="numberOfItemsPerPage">The number of items per page</param>
        /// <returns>List of exception items depending on filter</returns>
        public ICollection<ExceptionItem> GetPagedFilterableExceptionItems(IEnumerable<EdaExceptionType> exceptionTypes, ExceptionFilter filter, Int32 pageNumber, Int32 numberOfItemsPerPage)
        {
            var sql = $@"{this.GetFilteredExceptionsQuery(RequestType.Get, exceptionTypes, new List<ExceptionFilter> { filter })}
ORDER BY ei.[Created] DESC
OFFSET @startingIndex ROWS
  FETCH NEXT @countOfRows ROWS ONLY
";
            var startingIndex = (pageNumber - 1) * numberOfItemsPerPage;

            return this.Qex.ReturnsCollection<ExceptionItem>(ParseExceptionItem)
                                .WithText(sql)
                                .AddIntParameter("@startingIndex", startingIndex)
                                .AddIntParameter("@countOfRows", numberOfItemsPerPage)
                                .WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
                                .Execute();
        }

        /// <summary>
        /// Gets a list of processable exception items that are associated with a specific exception filter type.
        /// </summary>
        /// <param name="types">Exception types to filter the exceptions.</param>
        /// <param name="exceptionFilter">List of Exception Filters</param>
        /// <returns>List of exception items.</returns>
        public ICollection<ExceptionItem> GetProcessableExceptionItems(IEnumerable<EdaExceptionType> types, ExceptionFilter exceptionFilter)
        {
            var exceptionFilters = exceptionFilter == null ? null : new[] {exceptionFilter};
            var sql = this.GetFilteredExceptionsQuery(RequestType.Get, types, exceptionFilters);

            return this.Qex.ReturnsCollection<ExceptionItem>(ParseExceptionItem)
                                .WithText(sql).Execute();
        }

        /// <summary>
        /// Gets the list of source id information per exception type
        /// </summary>
        /// <param name="type">The exception type</param>
        /// <param name="inventoryIds">The collection of inventory ids</param>
        /// <returns>The list of source id information for the requested exception type</returns>
        public ICollection<SourceIdInformation> GetSourceIdInformation(EdaExceptionType type, IEnumerable<Int32> inventoryIds)
        {
            SourceIdInformation ParseSourceIdInformation(DbDataReader r) =>
                new SourceIdInformation
                {
                    SourceId = r.GetInt32("SourceId"),
                    SourceIdCount = r.GetInt32("SourceIdCount")
            };

            return this.Qex.ReturnsCollection<SourceIdInformation>(ParseSourceIdInformation)
                                .WithText(@"
SET NOCOUNT ON
SELECT DISTINCT e.[SourceId], COUNT(*) AS [SourceIdCount] 
FROM [dbo].[Exceptions] e WITH (NOLOCK)
INNER JOIN @inventoryIds ids ON ids.[Value] = e.[InventoryId]
WHERE e.[ExceptionType] = @exceptionType
GROUP BY e.[SourceId];
")
                                .AddIntListParameter("@inventoryIds", inventoryIds)
                                .AddStringParameter("@exceptionType", type.ToString())
                                .Execute();
        }

        /// <summary>
        /// Determines whether the given inventory item has an exception associated with it
        /// </summary>
        /// <param name="inventoryId">The inventory id</param>
        /// <returns>True if there is an exception attached to the inventory id.  False otherwise.</returns>
        public Boolean InventoryItemHasException(Int32 inventoryId)
        {
            return this.Qex.ReturnsScalar<Int32>()
                          .WithText(@"
SELECT CASE WHEN EXISTS (SELECT * FROM [dbo].[Exceptions] 
                         WHERE [InventoryId] = @InventoryId)
            THEN 1
            ELSE 0
        END
")
                          .AddIntParameter("@InventoryId", inventoryId)
                          .Execute() > 0;
        }

        /// <summary>
        /// Parses an exception item from a db data reader object.
        /// </summary>
        /// <param name="r">The database reader object</param>
        /// <returns>The item as parsed from the SQL reader.</returns>
        private static ExceptionItem ParseExceptionItem(DbDataReader r)
        {
            return new ExceptionItem
            {
                Id = r.GetInt32("Id"),
                SourceId = r.GetInt32Nullable("SourceId"),
                AgentInstanceId = r.GetInt32Nullable("AgentInstanceId"),
                InventoryId = r.GetInt32Nullable("InventoryId"),
                ExceptionType = r.GetEnumFromString<EdaExceptionType>("ExceptionType"),
                FileRef = r.GetString("FileRef"),
                Message = r.GetString("Message"),
                Detail = r.GetString("Detail"),
                Created = r.GetDateTime("Created"),
                Activity = r.GetEnumFromString<Activities>("Activity"),
                Category = r.GetEnumFromString<EdaExceptionCategory>("Category"),
                ReviewId = r.GetInt32Nullable("ReviewId"),
                Config = r.GetStringNullable("Config"),
                ProcSessId = r.GetInt32("ProcSessId"),
                ExcludeItem = r.GetBoolean("ExcludeItem")
            };
        }

        /// <summary>
        /// Builds the exception filter values query
        /// </summary>
        /// <param name="filterType">The filter type</param>
        /// <param name="applyImportSessionIdFilter">For installations where ImportSessionId filtering is turned on, setting this to true will
        /// enable a source join for a where clause filter on the source table [ImportSessionId].</param>
        /// <param name="excludeItems">Indicates whether to exclude or include excluded items.</param>
        /// <returns>The SQL query for the requested filter type</returns>
        private String BuildExceptionFilterValuesQuery(ExceptionFilterType filterType, Boolean applyImportSessionIdFilter, Boolean excludeItems)
        {
            var sb = new StringBuilder();

            if (applyImportSessionIdFilter)
            {
                sb.Append(@" 
SELECT E.[ExceptionType], COUNT(E.[ExceptionType]) AS [ExceptionCount]
FROM [dbo].[Exceptions] E
JOIN [dbo].[InventoryItems] II ON II.[Id] = E.[InventoryId] 
");

                switch (filterType)
                {
                    case ExceptionFilterType.ImportSession:
                        sb.Append(@" 
JOIN [dbo].[Sources] S ON II.[SourceId] = S.[Id]
JOIN [dbo].[ImportSessions] IMS ON IMS.[Id] = S.[ImportSessionId]
WHERE S.[ImportSessionId] = @ImportSessionId 
");
                        break;
                    case ExceptionFilterType.FileType:
                        sb.Append(@" WHERE II.[FileType] = @FileType ");
                        break;
                    case ExceptionFilterType.Custodian:
                        sb.Append(@"
JOIN [dbo].[Custodians] C ON C.[Id] = II.[CustodianId]
WHERE II.[CustodianId] = @CustodianId
");
                        break;
                    case ExceptionFilterType.Source:
                        sb.Append(@" WHERE II.[SourceId] = @SourceId ");
                        break;
                }

                if (excludeItems)
                {
                    sb.Append(" AND E.[ExcludeItem] <> 1");
                }

                sb.Append(@"
GROUP BY e.[ExceptionType]
ORDER BY e.[ExceptionType]
");
                return sb.ToString();
            }

            var whereExcludeItem = excludeItems ? @"WHERE E.[ExcludeItem] <> 1" : String.Empty;
            switch (filterType)
            {
                case ExceptionFilterType.ImportSession:
                    sb.Append($@"
SELECT S.[ImportSessionId] AS [FilteredValue], IMS.[Label] AS [filteredValueDescription], COUNT(S.[ImportSessionId]) AS [FilteredValueCount] 
FROM [dbo].[Exceptions] E
    JOIN [dbo].[InventoryItems] II  ON II.[id] = E.[InventoryId]
    JOIN [dbo].[Sources] S ON II.[SourceId] = S.[Id]
    JOIN [dbo].[ImportSessions] IMS ON IMS.[Id] = S.[ImportSessionId] 
{whereExcludeItem}
GROUP BY S.[ImportSessionId], IMS.[Label]
ORDER BY IMS.[Label]
");
                    break;
                case ExceptionFilterType.FileType:
                    sb.Append($@"
SELECT II.[FileType] AS [FilteredValue], II.[FileTypeDesc] AS [filteredValueDescription], COUNT(II.[FileType]) AS [FilteredValueCount] 
FROM [dbo].[Exceptions] E
   JOIN [dbo].[InventoryItems] II ON II.[Id] = E.[InventoryId] 
{whereExcludeItem}
GROUP BY II.[FileType], II.[FileTypeDesc]
ORDER BY II.[FileTypeDesc]
");
                    break;
                case ExceptionFilterType.Custodian:
                    sb.Append($@"
SELECT II.[CustodianId] AS [FilteredValue], C.[Name] AS [filteredValueDescription], COUNT(II.[CustodianId]) AS [FilteredValueCount] 
FROM [dbo].[Exceptions] E
     JOIN [dbo].[InventoryItems] II ON II.[Id] = E.[InventoryId]
     JOIN [dbo].[Custodians] C ON C.[Id] = II.[CustodianId]
{whereExcludeItem}
GROUP BY II.[CustodianId], C.[Name] 
ORDER BY C.[Name]
");
                    break;
                case ExceptionFilterType.Source:
                    sb.Append($@"
SELECT S.[Id] AS [FilteredValue], S.[Label] AS [filteredValueDescription], COUNT(S.[Id]) AS [FilteredValueCount] 
FROM [dbo].[Exceptions] E
     JOIN [dbo].[InventoryItems] II ON II.[Id] = E.[InventoryId]
     JOIN [dbo].[Sources] S ON S.[Id] = II.[SourceId]
{whereExcludeItem}
GROUP BY S.[Id], S.[Label] 
ORDER BY S.[Label]
");
                    break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the SQL required to modify the source counters
        /// </summary>
        /// <param name="entries">A collection of source ids which will be modified</param>
        /// <returns>The SQL required to modify the source counters</returns>
        private String GetCountIncrementorSql(IEnumerable<ExceptionItem> entries)
        {
            var analysis = 0;
            var failures = 0;
            var errors = 0;
            var other = 0;
            var sourceId = entries.First().SourceId.GetValueOrDefault();

            foreach (var temp in entries)
            {

                if (temp.Category == EdaExceptionCategory.Analysis)
                {
                    failures++;
                    if (temp.Activity == Activities.Analysis)
                    {
                        analysis++;
                    }
                }
                else if (temp.Category == EdaExceptionCategory.Error)
                {
                    errors++;
                }
                else if (temp.Category == EdaExceptionCategory.Other)
                {
                    other++;
                }
            }

            // We have to increment the counters
            return $@"
;UPDATE [dbo].[Sources] SET
    [AnalysisFailures]=[AnalysisFailures] + {analysis},
    [Failures]=[Failures] + {failures},
    [Errors]=[Errors] + {errors},
    [Exceptions]=[Exceptions] + {other}
WHERE [Id]={sourceId}
";
        }

        /// <summary>
        /// Gets the SQL used to filter exceptions returned from the database.
        /// </summary>
        /// <param name="requestType">Identified type of Exception Filter Request.</param>
        /// <param name="types">Exception types to filter the exceptions.</param>
        /// <param name="includeFilteredDocuments">Include filtered counts in the request.</param>
        /// <param name="excludeItems">Indicates whether to exclude or include excluded items.</param>
        /// <param name="exceptionFilters">List of Exception Filters.</param>
        /// <returns>The SQL statement used to query the database.</returns>
        /// <remarks>This method uses several string variables in order to denote where some SQL should go.
        /// NOTE - These strings are:
        ///         1. =====JOINS TO INSERT=====   which indicates that the SQL joins should be placed
        ///         2. =====WHERE CLAUSE TO INSERT===== which indicates that the SQL where clause should be placed
        ///  </remarks>
        private String GetFilteredExceptionsQuery(RequestType requestType, IEnumerable<EdaExceptionType> types = null, IEnumerable<ExceptionFilter> exceptionFilters = null, Boolean includeFilteredDocuments = true, Boolean excludeItems = false)
        {
            //
            // Get the part of the SQL statement which will define what will be the part of the select statement
            //
            var aliasedColumns = requestType == RequestType.Get ? ExceptionItemAliasedColumns : 
                                    requestType == RequestType.Count ? "COUNT(ei.[Id])" :
                                    requestType == RequestType.GroupCount ? "ei.[ExceptionType], COUNT(ei.[ExceptionType]) AS [ExceptionCount]" :
                                    requestType == RequestType.Exists ? "TOP 1 1" : "*";
            //
            // Determine if the exception filter only contains an import session or source filter for exceptions where inventory id is null
            //
            var filterOnIeCountsOnly = types != null && 
                                       exceptionFilters != null &&
                                       types.Contains(EdaExceptionType.CollectionSummary) &&
                                       exceptionFilters.Count() == 1 &&
                                       (exceptionFilters.First().FilterType == ExceptionFilterType.ImportSession ||
                                        exceptionFilters.First().FilterType == ExceptionFilterType.Source);

            var joinString = (!filterOnIeCountsOnly && 
                              exceptionFilters != null) ||
                             !includeFilteredDocuments ? "LEFT OUTER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = ei.[InventoryId]" : String.Empty;
            var groupBy = requestType == RequestType.GroupCount ? "GROUP BY ei.[ExceptionType]" : String.Empty;

            var sql = $@"SELECT {aliasedColumns}
FROM [dbo].[Exceptions] AS ei
{joinString}
{"=====JOINS TO INSERT====="}
{"=====WHERE CLAUSE TO INSERT====="}
{groupBy}
";
            //
            // First filter exceptions by exception type
            //
            var aggregatedJoinCollection = new List<String>();
            var aggregatedWhereCollection = new List<String>();
            if (!types.IsNullOrEmpty())
            {
                var joinedTypes = String.Join("','", types.Select(x => x.ToString()));
                var andWhere = $@"(ei.[ExceptionType] IN ('{joinedTypes}'))";
                aggregatedWhereCollection.Add(andWhere);
            }

            //
            // Then filter the exception by the additional exceptionFilter terms - chosen via the filter screen
            //
            if (exceptionFilters != null)
            {
                //
                // Handle custodian filter
                // 
                var custodianIds = exceptionFilters.Where(p => p.FilterType == ExceptionFilterType.Custodian)
                                                    .Select(p => p.FilterValueID).ToArray();
                if (custodianIds.Any())
                {
                    aggregatedWhereCollection.Add("(ii.[CustodianId] IN (" + String.Join(",", custodianIds.Select(x => x.ToString())) + "))");
                }

                //
                // Handle file type filter
                //
                var fileTypeIds = exceptionFilters.Where(p => p.FilterType == ExceptionFilterType.FileType)
                                                    .Select(p => p.FilterValueID).ToArray();
                if (fileTypeIds.Any())
                {
                    aggregatedWhereCollection.Add("(ii.[FileType] IN (" + String.Join(",", fileTypeIds.Select(x => x.ToString())) + "))");
                }

                //
                // Handle import session filter
                // We need to use the source table instead.  For Errors and Failures we don't get inventory ids
                // in the exceptions table - we get source ids
                //
                var importSessionIds = exceptionFilters.Where(p => p.FilterType == ExceptionFilterType.ImportSession)
                                                       .Select(p => p.FilterValueID).ToArray();
                if (importSessionIds.Any())
                {
                    var idForSourceJoin = filterOnIeCountsOnly ? "ei" : "ii";
                    aggregatedJoinCollection.Add("INNER JOIN [dbo].[Sources] AS s ON s.[Id] = " + idForSourceJoin + ".[SourceId] ");
                    aggregatedWhereCollection.Add("(s.[ImportSessionId] IN (" + String.Join(",", importSessionIds.Select(x => x.ToString())) + "))");
                }

                //
                // Handle Source filter
                //
                var sourceIds = exceptionFilters.Where(p => p.FilterType == ExceptionFilterType.Source)
                                                    .Select(p => p.FilterValueID).ToArray();
                if (sourceIds.Any())
                {
                    aggregatedWhereCollection.Add("(ei.[SourceId] IN (" + String.Join(",", sourceIds.Select(x => x.ToString())) + "))");
                }
            }

            //
            // Adjust where clause if include filtered documents checkbox is not checked
            //
            if (!includeFilteredDocuments)
            {
                aggregatedWhereCollection.Add("(ii.[Id] IS NULL OR ii.[IsFilteredFamily] = 1)");
            }

            //
            // Don't include excluded items
            //
            if (excludeItems)
            {
                aggregatedWhereCollection.Add("ei.[ExcludeItem] <> 1");
            }

            //
            // Aggregate where statement
            // 
            var where = aggregatedWhereCollection.Count > 0 ? "WHERE " + String.Join(" AND ", aggregatedWhereCollection) : string.Empty;

            //
            // Aggregate join statement
            // 
            var joinStatement = String.Join(Environment.NewLine, aggregatedJoinCollection);

            //
            // Override the tokens with the where and join statements
            //
            return sql.Replace("=====JOINS TO INSERT=====", joinStatement).Replace("=====WHERE CLAUSE TO INSERT=====", where);
        }
    }
}
