/*
 * Stores and reads imaging items in SQL Server through the shared QueryExecutor. New items are
 * copied into a DataTable and inserted with either a bulk copy or a table-valued parameter,
 * depending on how many there are. Result updates follow the same pattern: they fill a DataTable
 * whose columns must match a server table type, then join it to [img].[ImagingItems] by Id. The
 * read methods report whether a session still has items in state 0, count items per state, and
 * list the page file names of a document. Each Create…Table helper is paired with a Populate…
 * helper, and the column order of the first fixes the positional order the second must pass to
 * Rows.Add.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NearNativeImagingContract;
using NearNativeImagingContract.DataObjects;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Sql.SqlServer;

namespace ImagingRepository
{
    internal sealed class ImagingItemRepository : IImagingItemRepository
    {
        /// <summary>
        /// Number of rows sent per round trip when the bulk-copy path is used.
        /// </summary>
        private const int BulkCopyBatchSize = 10000;
        /// <summary>
        /// Joins an item's FileList into one column value, e.g. ["p1.tif","p2.tif"] becomes
        /// "p1.tif#p2.tif".
        /// </summary>
        private const char FileListDelimiter = '#';
        /// <summary>
        /// Item count above which AddImagingItems switches from the table-valued insert to bulk
        /// copy.
        /// </summary>
        private const int TvpThreshold = 10000;

        private readonly QueryExecutor Qex;

        internal ImagingItemRepository(QueryExecutor queryExecutor)
        {
            this.Qex = queryExecutor;
        }                       

        public int AddImagingItems(ICollection<INewImagingItem> imagingItems)
        {
            // The columns built here must be filled in the same order by PopulateDataTable,
            // because rows are added by position.
            var dtValues = CreateImagingItemsTable();
            dtValues = PopulateDataTable(dtValues, imagingItems);

            // The comparison is strictly greater, so 10000 items still go through the TVP insert
            // while 10001 go through bulk copy; both paths receive the same filled DataTable.
            return imagingItems.Count > TvpThreshold
                ? AddImagingItemsBulk(dtValues)
                : AddImagingItemsTVP(dtValues);
        }

        /// <summary>
        /// EXISTS wrapped in CASE yields 1 or 0, so the scalar always has a row, and the result is
        /// true when any item of the session has ItemStateId 0; NOLOCK reads without waiting on
        /// writers but can see uncommitted rows.
        /// </summary>
        public bool AnyPendingImagingItems(int sessionId)
        {
            return Qex.ReturnsScalar<int>()
            .WithText(@"
SELECT CASE
WHEN EXISTS (SELECT TOP 1 1 FROM [img].[ImagingItems] WITH(NOLOCK) WHERE [ItemStateId] = 0 AND [ImagingSessionId] = @sessionId)
    THEN 1 ELSE 0
END")
            .AddIntParameter("@sessionId", sessionId)
            .Execute() > 0;
        }

        /// <summary>
        /// Same check as AnyPendingImagingItems, but on ResizingItemStateId instead of ItemStateId.
        /// </summary>
        public bool AnyPendingResizingItems(int sessionId)
        {
            return Qex.ReturnsScalar<int>()
            .WithText(@"
SELECT CASE
WHEN EXISTS (SELECT TOP 1 1 FROM [img].[ImagingItems] WITH(NOLOCK) WHERE [ResizingItemStateId] = 0 AND [ImagingSessionId] = @sessionId)
    THEN 1 ELSE 0
END")
            .AddIntParameter("@sessionId", sessionId)
            .Execute() > 0;
        }

        /// <summary>
        /// Returns the page file names of one document in page order and skips pages with no file
        /// name. If several documents share the GUID, TOP 1 without ORDER BY picks one of them, and
        /// an unknown GUID returns no rows.
        /// </summary>
        public ICollection<string> GetImagePaths(Guid documentIdentifier)
        {
            const string CorSql = @"
    SELECT [PageFilename] FROM [dbo].[tblPage] WHERE [ID] = 
(SELECT TOP 1 [Id] FROM [dbo].[tblDoc] WHERE [_GUID] = @guid)
AND [PageFilename] IS NOT NULL
ORDER BY [Page]
";
            return Qex.ReturnsCollection<string>()
            .WithText(CorSql)
            .AddGuidParameter("@guid", documentIdentifier)
            .Execute();
        }

        /// <summary>
        /// The LEFT JOIN from the state table keeps every state, and COUNT over the item column
        /// counts only matched rows. So a state with no items in the session comes back with 0
        /// instead of being absent; e.g. three states with items only in the first give {first: n,
        /// second: 0, third: 0}.
        /// </summary>
        public IDictionary<ImagingItemState, int> GetItemCountByImagingState(int sessionId)
        {
            var stateCounts = Qex.ReturnsCollection<Tuple<ImagingItemState, int>>(reader =>
            new Tuple<ImagingItemState, int>(
                (ImagingItemState)reader.GetByte("StateId"),
                reader.GetInt32("StateCount")))
            .WithText(@"
SELECT state.[Id] AS [StateId], COUNT(item.[ItemStateId]) AS [StateCount]
FROM [img].[ImagingItemStates] state
LEFT JOIN [img].[ImagingItems] item ON item.[ItemStateId] = state.[Id] AND item.[ImagingSessionId] = @sessionId
GROUP BY state.[Id]
")
            .AddIntParameter("@sessionId", sessionId)
            .Execute();

            // Turns the (state, count) pairs into a dictionary keyed by state; the GROUP BY means
            // each state id appears only once.
            return stateCounts.ToDictionary();
        }
               
        /// <summary>
        /// Resizing counterpart of GetItemCountByImagingState, reading the resizing state table and
        /// ResizingItemStateId.
        /// </summary>
        public IDictionary<ResizingItemState, int> GetItemCountByResizingState(int sessionId)
        {
            var stateCounts = Qex.ReturnsCollection<Tuple<ResizingItemState, int>>(reader =>
            new Tuple<ResizingItemState, int>(
                (ResizingItemState)reader.GetByte("StateId"),
                reader.GetInt32("StateCount")))
            .WithText(@"
SELECT state.[Id] AS [StateId], COUNT(item.[ResizingItemStateId]) AS [StateCount]
FROM [img].[ResizingItemStates] state
LEFT JOIN [img].[ImagingItems] item ON item.[ResizingItemStateId] = state.[Id] AND item.[ImagingSessionId] = @sessionId
GROUP BY state.[Id]
")
            .AddIntParameter("@sessionId", sessionId)
            .Execute();

            return stateCounts.ToDictionary();
        }

        /// <summary>
        /// Writes imaging results back by joining the filled table-valued parameter to
        /// [img].[ImagingItems] on Id. Items whose Id has no matching row are not updated, and
        /// ErrorMessage is overwritten on every matched row.
        /// </summary>
        public void UpdateImagingResults(ICollection<IImagingItem> items)
        {
            var dtValues = CreateImagingItemsUpdateTable();
            dtValues = PopulateImagingUpdateDataTable(dtValues, items);

            Qex.ReturnsNothing()
            .WithText(@"
UPDATE II
SET
    II.[StartTime] = U.[StartTime],
    II.[EndTime] = U.[EndTime],
    II.[ItemStateId] = U.[ItemStateId],
    II.[TotalPages] = U.[TotalPages],
    II.[FileList] = U.[FileList],
    II.[ErrorMessage] = U.[ErrorMessage]
FROM @imgItems U
INNER JOIN [img].[ImagingItems] II
ON II.Id = U.Id
")
            .AddTableValuedParameter("@imgItems", "[img].[ImagingItemsList]", dtValues)
            .Execute();
        }

        /// <summary>
        /// Writes resizing results the same way; it also sets ErrorMessage, so a resizing update
        /// replaces any message left by the imaging step.
        /// </summary>
        public void UpdateResizingResults(ICollection<IImagingItem> items)
        {
            var dtValues = CreateResizingItemsUpdateTable();
            dtValues = PopulateResizingUpdateDataTable(dtValues, items);

            Qex.ReturnsNothing()
            .WithText(@"
UPDATE II
SET
    II.[ResizingStartTime] = U.[ResizingStartTime],
    II.[ResizingEndTime] = U.[ResizingEndTime],
    II.[ResizingItemStateId] = U.[ResizingItemStateId],
    II.[ErrorMessage] = U.[ErrorMessage]
FROM @resizeItems U
INNER JOIN [img].[ImagingItems] II
ON II.Id = U.Id
")
            .AddTableValuedParameter("@resizeItems", "[img].[ResizingItemsList]", dtValues)
            .Execute();
        }

        /// <summary>
        /// Column names and order must match the [img].[ImagingItemsTVP] table type used by
        /// AddImagingItemsTVP, and the names must match the bulk-copy column mappings.
        /// </summary>
        private static DataTable CreateImagingItemsTable()
        {
            return new DataTable
            {
                Columns =
                {
                    { "ImagingSessionId", typeof(int) },
                    { "DocumentIdentifier", typeof(Guid) },
                    { "ProducedImageFileName", typeof(string) },
                    { "SourceFile", typeof(string) },
                    { "TimeZoneId", typeof(string) },
                    { "SourceFileTypeId", typeof(int) },
                    { "Password", typeof(string) }
                }
            };
        }

        /// <summary>
        /// Column order must match the [img].[ImagingItemsList] table type used by
        /// UpdateImagingResults.
        /// </summary>
        private static DataTable CreateImagingItemsUpdateTable()
        {
            return new DataTable
            {
                Columns =
                {
                    { "Id", typeof(int) },
                    { "StartTime", typeof(DateTime) },
                    { "EndTime", typeof(DateTime) },
                    { "ItemStateId", typeof(byte) },
                    { "TotalPages", typeof(int) },
                    { "FileList", typeof(string) },
                    { "ErrorMessage", typeof(string) }
                }
            };
        }

        /// <summary>
        /// Column order must match the [img].[ResizingItemsList] table type used by
        /// UpdateResizingResults.
        /// </summary>
        private static DataTable CreateResizingItemsUpdateTable()
        {
            return new DataTable
            {
                Columns =
                {
                    { "Id", typeof(int) },
                    { "ResizingStartTime", typeof(DateTime) },
                    { "ResizingEndTime", typeof(DateTime) },
                    { "ResizingItemStateId", typeof(byte) },                    
                    { "ErrorMessage", typeof(string) }
                }
            };
        }

        /// <summary>
        /// Adds one row per item in the column order of CreateImagingItemsTable and returns the
        /// same table instance it was given.
        /// </summary>
        private static DataTable PopulateDataTable(DataTable dt, ICollection<INewImagingItem> imagingItems)
        {
            foreach (var i in imagingItems)
            {
                // A null or empty password is stored as an empty string.
                dt.Rows.Add(
                    i.ImagingSessionId
                    ,i.DocumentIdentifier
                    ,i.ProducedImageFileName
                    ,i.SourceFile
                    ,i.TimeZoneId
                    ,i.SourceFileTypeId
                    ,string.IsNullOrEmpty(i.Password) ? string.Empty : i.Password
                    );
            }

            return dt;
        }
               
        private static DataTable PopulateImagingUpdateDataTable(DataTable dt, ICollection<IImagingItem> imagingItems)
        {
            foreach (var i in imagingItems)
            {
                // FileList and ErrorMessage become empty strings when empty; otherwise the file
                // names are joined with '#'. ItemState is passed as an int into the byte column,
                // so the DataTable converts it when the row is added.
                dt.Rows.Add(
                    i.Id
                    ,i.StartTime
                    ,i.EndTime
                    ,(int)i.ItemState
                    ,i.TotalPages
                    ,i.FileList.IsNullOrEmpty() ? string.Empty : string.Join(FileListDelimiter.ToString(), i.FileList)
                    ,string.IsNullOrEmpty(i.ErrorMessage) ? string.Empty : i.ErrorMessage
                    );
            }

            return dt;
        }

        private static DataTable PopulateResizingUpdateDataTable(DataTable dt, ICollection<IImagingItem> imagingItems)
        {
            foreach (var i in imagingItems)
            {
                // A null or empty ErrorMessage becomes an empty string; the values follow
                // CreateResizingItemsUpdateTable's column order.
                dt.Rows.Add(
                    i.Id
                    ,i.ResizingStartTime
                    ,i.ResizingEndTime
                    ,(int)i.ResizingItemState
                    ,string.IsNullOrEmpty(i.ErrorMessage) ? string.Empty : i.ErrorMessage
                    );
            }

            return dt;
        }

        /// <summary>
        /// Streams the table into [img].[ImagingItems] in batches of BulkCopyBatchSize, mapping
        /// each source column to the destination column of the same name. The returned count is the
        /// number of rows in the table, not a count reported by the server.
        /// </summary>
        private int AddImagingItemsBulk(DataTable valuesTable)
        {
            Qex.AsBulkCopy()
            .WithDestinationTableName("[img].[ImagingItems]")
            .WithBatchSize(BulkCopyBatchSize)
            .AddColumnMapping("ImagingSessionId", "ImagingSessionId")
            .AddColumnMapping("DocumentIdentifier", "DocumentIdentifier")
            .AddColumnMapping("ProducedImageFileName", "ProducedImageFileName")
            .AddColumnMapping("SourceFile", "SourceFile")
            .AddColumnMapping("TimeZoneId", "TimeZoneId")
            .AddColumnMapping("SourceFileTypeId", "SourceFileTypeId")
            .AddColumnMapping("Password", "Password")
            .WithTimeout(-1)
            .Execute(valuesTable);

            return valuesTable.Rows.Count;
        }

        /// <summary>
        /// Inserts every row of the table-valued parameter in a single INSERT…SELECT and returns
        /// whatever the executor's Execute yields.
        /// </summary>
        private int AddImagingItemsTVP(DataTable valuesTable)
        {
            const string sqlBulkInsert = @"
INSERT INTO [img].[ImagingItems] ([ImagingSessionId], [DocumentIdentifier], [ProducedImageFileName], [SourceFile], [TimeZoneId], [SourceFileTypeId], [Password]) 
SELECT [ImagingSessionId], [DocumentIdentifier], [ProducedImageFileName], [SourceFile], [TimeZoneId], [SourceFileTypeId], [Password]
FROM @imgitems
";
            return Qex.ReturnsNothing()
            .WithText(sqlBulkInsert)
            .AddTableValuedParameter("@imgitems", "[img].[ImagingItemsTVP]", valuesTable)
            .Execute();
        }
    }
}
