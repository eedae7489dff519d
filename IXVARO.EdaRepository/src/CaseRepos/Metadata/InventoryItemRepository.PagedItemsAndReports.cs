/*
 * Reads inventory items and report aggregates from the case database through the fluent Qex query
 * builder. Each method writes its SQL, binds parameters, names a row parser and calls Execute. The
 * paged reads turn a 1-based page number into an OFFSET over rows ordered by Id. Two methods
 * return a pair: a total count that is read at once, and a delegate that fetches pages on demand
 * from the same filter. The report methods group items by custodian and month, read family totals,
 * or split items by whether their filter date can be charted.
 */
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Dynamic;
using System.Linq;
using System.Text;
using static IXVARO.EdaData.MetadataEnums;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    internal sealed partial class InventoryItemRepository : IInventoryItemRepository
    {
        /// <summary>
        /// Returns one page of the items stored for a saved search, in ascending item Id order, so
        /// a page never depends on the order results were saved in.
        /// </summary>
        public ICollection<InventoryItem> GetPagedInventoryItemsForSearch(int pageNumber, int numberOfItemsPerPage, int savedSearchId)
        {
            // Converts the 1-based page number to a row offset; page 3 with 50 per page gives
            // (3-1)*50 = 100, so rows 101 to 150 are returned, and page 1 starts at 0.
            int startingIndex = (pageNumber - 1) * numberOfItemsPerPage;

            const string query = @"
SELECT ii.[Id], ii.[GUID], ii.[Analyzed], ii.[AnalysisFailed], ii.[Duplicate], ii.[Nist], ii.[CustomFileHash], ii.[MetaType], ii.[Originator], ii.[ParentCat], ii.[FileCat], 
ii.[SourceId], ii.[CustodianId], ii.[DirectoryId], ii.[Filename], ii.[CompositeName], ii.[CompositeUri], ii.[CompressedSize], ii.[Size], ii.[Uuid], ii.[MailStoreId], ii.[ContainerId], ii.[InventoryPid], ii.[FamilyPid], ii.[Pid], 
ii.[Lvl], ii.[EmbedOffset], ii.[HasChildren], ii.[IdentStatus], ii.[MetaStatus], ii.[DigestStatus], ii.[ListingStatus], ii.[ContentStatus], ii.[LangIdStatus], ii.[NistStatus], ii.[OcrStatus], ii.[ContentPresent], ii.[ContentAbstract], 
ii.[Encrypted], ii.[Decrypted], ii.[Password], ii.[IndexId], ii.[IndexStorageId], ii.[IndexStatus], ii.[Hash], ii.[Md5Hash], ii.[Sha1Hash], ii.[FileType], ii.[FileTypeDesc], ii.[MimeType], ii.[Platform], ii.[ContentType], ii.[StorageMethod], 
ii.[FsCreated], ii.[FsLastMod], ii.[FsLastAccessed], ii.[FsAttributes], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[IsExportable], ii.[DeletePending], ii.[Created], ii.[IsFilterable], ii.[IsFiltered], ii.[IsFilteredFamily], 
ii.[FamilyCount], ii.[FamilySize], ii.[IsCompound], ii.[IsCompoundChild], ii.[ReviewPriorityId], ii.[DedupStatus], ii.[DocExt], ii.[IsSuspectExt]
FROM [dbo].[SavedSearchResults] ssr
  JOIN [dbo].[InventoryItems] ii ON ssr.[InventoryItemID] = ii.[Id]
WHERE ssr.[SavedSearchID] = @savedSearchId
ORDER BY ii.[Id]
  OFFSET @startingIndex ROWS
  FETCH NEXT @countOfRows ROWS ONLY
";
            // The expected row count is set to the page size because FETCH NEXT caps the result at
            // that many rows.
            return Qex.ReturnsCollection(ParseInventoryItem)
                .WithText(query)
                .AddIntParameter("@savedSearchId", savedSearchId)
                .AddIntParameter("@startingIndex", startingIndex)
                .AddIntParameter("@countOfRows", numberOfItemsPerPage)
                .WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
                .Execute();
        }

        /// <summary>
        /// Counts the export's items at once, then returns a delegate that reads a page of those
        /// items each time it is called; the count is fixed when this method runs, while each page
        /// is read when the delegate runs.
        /// </summary>
        public (int, Func<int, int, ICollection<InventoryItem>>) GetPagedItemsByExport(int exportId, bool pending)
        {
            // In pending mode, only export rows that are not yet exported and have no recorded
            // errors are counted and paged.
            const string pendingQueryWhereText = " AND e.[IsExported] = 0 AND e.[ErrorCount] = 0 ";
            string queryWhereText = pending ? pendingQueryWhereText : string.Empty;

            // The interpolation holes produce plain text, so this becomes "SELECT COUNT(*) ...
            // WHERE e.[ExportId] = @exportId" followed by the pending filter when that mode is on.
            string queryText = $@"
SELECT {"COUNT(*)"} 
FROM [dbo].[InventoryItems] ii
    JOIN [dbo].[ExportItems] e ON e.[InventoryItemID] = ii.[Id]
WHERE e.[ExportId] = @exportId {queryWhereText} 
{string.Empty}
";
            var totalRecords = Qex.ReturnsScalar<int>()
                .WithText(queryText)
                .AddIntParameter("@exportId", exportId)
                .Execute();

            // Captures exportId and the same WHERE fragment used for the count, so the pages cover
            // the set that was counted.
            ICollection<InventoryItem> GetItems(int pageNumber, int pageSize)
            {
                return GetPagedItemsExportQuery(Qex, pageNumber, pageSize, exportId, queryWhereText);
            }
            return (totalRecords, GetItems);
        }

        /// <summary>
        /// Builds one FROM/JOIN/WHERE body from the OCR filters, uses it for a total count, then
        /// reuses it in a paged SELECT that the returned delegate runs once per requested page.
        /// </summary>
        public (int, Func<int, int, ICollection<InventoryItem>>) GetPagedOcrItemsQuery(ICollection<int> filteredOcrTypes, byte ocrStatus, OcrFilterType ocrFilterType, int filterValueId, int dtSearchContentItemValue, bool limitOcrWithTextAndImages, int maxOcrableContentSize)
        {
            // With the limit on, a document only qualifies through its images if it also has no
            // extracted content or at most maxOcrableContentSize of it; with 1000, an imaged
            // document with 800 of content passes and one with 1200 does not. Otherwise having
            // images is enough.
            var docHasImagesClause = limitOcrWithTextAndImages ? $"(EDOC.[DocHasImages] = 1 AND (II.[ContentPresent] = 0 OR (II.[ContentPresent] = 1 AND CI.[ContentSize] <= {maxOcrableContentSize})))" : "EDOC.[DocHasImages] = 1";
            var joins = new List<string>();

            var whereClauses = new List<string>
            {
                // filter for inventory items which are family representatives
                @"
(ii.[IsFilteredFamily] IS NOT NULL AND ii.[IsFilteredFamily] = 1) AND (ii.[Encrypted] = 0 OR ii.[Decrypted] = 1)
"
            };

            // The type ids are written into the SQL text as a comma-separated list, so the filter
            // matches only the listed file types.
            whereClauses.Add("ii.[FileType] IN (" + string.Join(",", filteredOcrTypes.Select(x => x.ToString())) + ")");

            // PendingOCR filters on OcrStatus alone and adds no joins, because its condition never
            // touches content or document rows.
            if (ocrStatus == (byte)FilterOcrStatus.PendingOCR)
            {
                whereClauses.Add($"(ii.[OcrStatus] = 1)");
            }
            else if (ocrStatus == (byte)FilterOcrStatus.AlreadyOCR)
            {
                // The other two branches need the ci and edoc joins, because their conditions and
                // docHasImagesClause read content source, content size and image columns.
                joins.Add("LEFT OUTER JOIN [dbo].[ContentItems] ci ON ci.[InventoryId] = ii.[Id] ");
                joins.Add("LEFT OUTER JOIN [dbo].[EDocuments] edoc ON edoc.[InventoryId] = ii.[Id] ");
                // Items not pending OCR qualify if they have no content row, if their content came
                // from a source other than dtSearchContentItemValue, or if they pass the image
                // test.
                whereClauses.Add($"(ii.[OcrStatus] <> 1 OR ii.[OcrStatus] IS NULL) AND (ci.[InventoryId] IS NULL OR ci.[Source] <> {dtSearchContentItemValue} OR {docHasImagesClause})");
            }
            else
            {
                joins.Add("LEFT OUTER JOIN [dbo].[ContentItems] ci ON ci.[InventoryId] = ii.[Id] ");
                joins.Add("LEFT OUTER JOIN [dbo].[EDocuments] edoc ON edoc.[InventoryId] = ii.[Id] ");
                // Any other status value applies only the content and image test, whatever the
                // item's OcrStatus is.
                whereClauses.Add($"(ci.[InventoryId] IS NULL OR ci.[Source] <> {dtSearchContentItemValue} OR {docHasImagesClause})");
            }

            // The custodian filter reads a column of the item itself, so it needs no join.
            if (ocrFilterType == OcrFilterType.Custodian) whereClauses.Add("(ii.[CustodianId] = " + filterValueId.ToString() + ")");
            else if (ocrFilterType == OcrFilterType.ImportSession)
            {
                // An import session is reached only through the item's source, so filtering by
                // session adds the Sources join first.
                joins.Add("LEFT OUTER JOIN [dbo].[Sources] s ON s.[Id] = ii.[SourceId] ");
                whereClauses.Add("(s.[ImportSessionId] = " + filterValueId.ToString() + ")");
            }

            // Each clause is already self-contained or wrapped in parentheses, which lets them be
            // joined with AND without changing their meaning.
            var whereConditions = string.Join(" AND ", whereClauses);
            var joinClause = string.Join(Environment.NewLine, joins);
            // The two markers are replaced one at a time; the shared body query1 is used by both
            // the count and the page query, so both select the same rows.
            var query1 = @"
 FROM [dbo].[InventoryItems] ii
=====JOINS TO INSERT=====
WHERE =====WHERE CLAUSE TO INSERT=====
".Replace("=====JOINS TO INSERT=====", joinClause);
            query1 = query1.Replace("=====WHERE CLAUSE TO INSERT=====", whereConditions);
            string query2 = "SELECT COUNT(*) " + query1;

            int totalRecordCount = Qex.ReturnsScalar<int>()
                .WithText(query2)
                .Execute();
            // Puts the full column list in front of the shared body and pages by Id;
            // @startingIndex and @countOfRows are not bound here, and only this text, the page
            // number and the page size reach GetPagedItemsOcrQuery.
            string finalQueryText = @"SELECT ii.[Id], ii.[GUID], ii.[Analyzed], ii.[AnalysisFailed], ii.[Duplicate], ii.[Nist], ii.[CustomFileHash], ii.[MetaType], ii.[Originator], ii.[ParentCat], ii.[FileCat], 
ii.[SourceId], ii.[CustodianId], ii.[DirectoryId], ii.[Filename], ii.[CompositeName], ii.[CompositeUri], ii.[CompressedSize], ii.[Size], ii.[Uuid], ii.[MailStoreId], ii.[ContainerId], ii.[InventoryPid], ii.[FamilyPid], ii.[Pid], 
ii.[Lvl], ii.[EmbedOffset], ii.[HasChildren], ii.[IdentStatus], ii.[MetaStatus], ii.[DigestStatus], ii.[ListingStatus], ii.[ContentStatus], ii.[LangIdStatus], ii.[NistStatus], ii.[OcrStatus], ii.[ContentPresent], ii.[ContentAbstract], 
ii.[Encrypted], ii.[Decrypted], ii.[Password], ii.[IndexId], ii.[IndexStorageId], ii.[IndexStatus], ii.[Hash], ii.[Md5Hash], ii.[Sha1Hash], ii.[FileType], ii.[FileTypeDesc], ii.[MimeType], ii.[Platform], ii.[ContentType], ii.[StorageMethod], 
ii.[FsCreated], ii.[FsLastMod], ii.[FsLastAccessed], ii.[FsAttributes], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[IsExportable], ii.[DeletePending], ii.[Created], ii.[IsFilterable], ii.[IsFiltered], ii.[IsFilteredFamily], 
ii.[FamilyCount], ii.[FamilySize], ii.[IsCompound], ii.[IsCompoundChild], ii.[ReviewPriorityId], ii.[DedupStatus], ii.[DocExt], ii.[IsSuspectExt]" + query1 + @"
ORDER BY ii.Id 
  OFFSET @startingIndex ROWS
  FETCH NEXT @countOfRows ROWS ONLY
";
            ICollection<InventoryItem> GetItems(int pageNumber, int pageSize)
            {
                return GetPagedItemsOcrQuery(Qex, finalQueryText, pageNumber, pageSize);
            }
            return (totalRecordCount, GetItems);
        }

        public ICollection<InventoryItemCaseBrowserSummary> GetPagedSummaryItems(int pageNumber, int numberOfItemsPerPage, IEnumerable<int> sourceIds)
        {
            if (sourceIds.IsNullOrEmpty()) // If there are no valid sources....
            {
                // Because the user may have selected sources but we didn't find them in the database (because of
                // the selection happened BEFORE the last time we did a sync between ECP and ECA) I should
                // return an empty list of items: 
                return new List<InventoryItemCaseBrowserSummary>(capacity: 0);
            }

            // Same 1-based conversion as the saved-search page: page 2 with 25 per page skips 25
            // rows.
            int startingIndex = (pageNumber - 1) * numberOfItemsPerPage;

            // @sourceIds is an int list parameter joined on its Value column, so only items from
            // the given sources appear; the left joins keep items that have no email or document
            // row, which leaves those columns null.
            const string query = @"
SELECT ii.[Id], ii.[InventoryPid], ii.[FileCat], ii.[Filename], ii.[FamilyPid], ii.[Hash], ii.[Lvl], ii.[HasChildren], ii.[MetaType], ii.[Originator], ii.[Pid], ii.[Size], 
    e.[From] AS EmailFrom, e.[Received] AS EmailReceived, e.[Sent] AS EmailSent, ed.[DocAuthor] AS EdocAuthor, ed.[DocCreated] AS EdocCreated, ed.[DocLastMod] AS EdocLastMod 
FROM [dbo].[InventoryItems] ii
    JOIN @sourceIds si ON ii.[SourceId] = si.[Value]
    LEFT OUTER JOIN [dbo].[Emails] e ON e.[InventoryId] = ii.[Id]
    LEFT OUTER JOIN [dbo].[EDocuments] ed on ed.[InventoryId] = ii.[Id] 
ORDER BY ii.[Id]
  OFFSET @startingIndex ROWS
  FETCH NEXT @countOfRows ROWS ONLY
";
            return Qex.ReturnsCollection(ParseInventoryItemCaseBrowserSummary)
                .WithText(query)
                .AddIntListParameter("@sourceIds", sourceIds)
                .AddIntParameter("@startingIndex", startingIndex)
                .AddIntParameter("@countOfRows", numberOfItemsPerPage)
                .WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
                .Execute();

            // Email and document fields use the nullable readers because the left joins return
            // nulls for items without the matching row.
            InventoryItemCaseBrowserSummary ParseInventoryItemCaseBrowserSummary(DbDataReader r)
            {
                return new InventoryItemCaseBrowserSummary
                {
                    InventoryId = r.GetInt32("Id"),
                    InventoryPid = r.GetInt32("InventoryPid"),
                    FileCat = r.GetInt32("FileCat"),
                    Filename = r.GetString("Filename"),
                    FamilyPid = r.GetInt32("FamilyPid"),
                    Hash = r.GetString("Hash"),
                    Lvl = r.GetInt32("Lvl"),
                    HasChildren = r.GetBoolean("HasChildren"),
                    MetaType = r.GetInt32("MetaType"),
                    Originator = r.GetInt32("Originator"),
                    Pid = r.GetInt32("Pid"),
                    Size = r.GetInt64("Size"),
                    EmailFrom = r.GetStringNullable("EmailFrom"),
                    EmailReceived = r.GetDateTimeNullable("EmailReceived"),
                    EmailSent = r.GetDateTimeNullable("EmailSent"),
                    EdocAuthor = r.GetStringNullable("EdocAuthor"),
                    EdocCreated = r.GetDateTimeNullable("EdocCreated"),
                    EdocLastMod = r.GetDateTimeNullable("EdocLastMod"),
                };
            }
        }

        /// <summary>
        /// Counts items whose file type is not one of the container types, optionally only those
        /// with content present; an empty type list excludes nothing, since NOT IN over an empty
        /// set is true.
        /// </summary>
        public int GetCountOfInventoryItemsExcludingContainers(bool withContent, IEnumerable<int> containerFileTypes)
        {
            // The extra condition is appended on its own line after the NOT IN test, so it joins
            // the WHERE with AND.
            string withContentText = withContent ? "    AND ii.[ContentPresent] = 1" : "";
            string query = $@"
SELECT COUNT(*)
FROM [dbo].[InventoryItems] ii
WHERE ii.[FileType] NOT IN (SELECT [Value] FROM @containerTypes)
{withContentText}";
            return Qex.ReturnsScalar<int>()
                .WithText(query)
                .AddIntListParameter("@containerTypes", containerFileTypes)
                .Execute();
        }

        /// <summary>
        /// Returns the family count and sizes of each row whose Id equals its FamilyPid, that is,
        /// one row per family, taken from its top item.
        /// </summary>
        public ICollection<InventoryItemSizeAndCounts> GetCountsAndSizesForAllFamilies()
        {
            const string query = @"
SELECT [Id], [FamilyCount], [Size], [FamilySize]
FROM [dbo].[InventoryItems] 
WHERE [Id] = [FamilyPid]
";
            return Qex.ReturnsCollection(ParseInventoryItemSizeAndCounts)
                .WithText(query)
                .Execute();

            InventoryItemSizeAndCounts ParseInventoryItemSizeAndCounts(DbDataReader r)
            {
                return new InventoryItemSizeAndCounts
                {
                    InventoryId = r.GetInt32("Id"),
                    FamilyCount = r.GetInt32("FamilyCount"),
                    Size = r.GetInt64("Size"),
                    FamilySize = r.GetInt64("FamilySize")
                };
            }
        }

        /// <summary>
        /// Maps item ids to the custodians that own them; several items sharing a custodian yield
        /// that custodian once because of DISTINCT.
        /// </summary>
        public ICollection<int> GetCustodianIds(IEnumerable<int> inventoryItemIds)
        {
            // A null or empty id list returns an empty list without touching the database.
            if (inventoryItemIds.IsNullOrEmpty())
            {
                return new List<int>();
            }
            string query = $@"
SELECT DISTINCT(ii.[CustodianId])
FROM [dbo].[InventoryItems] ii
INNER JOIN @inventoryIds ids on ids.[Value] = ii.[Id]
";
            return Qex.ReturnsCollection<int>()
                .WithText(query)
                .AddIntListParameter("@inventoryIds", inventoryItemIds)
                .Execute();
        }

        /// <summary>
        /// Builds a per-custodian, per-month report: one branch counts MetaType 1 items as emails,
        /// another counts MetaType 0 items as documents, and UNION ALL plus the outer SUM merges
        /// them so each custodian-month row carries both counts and their total.
        /// </summary>
        public ICollection<InventoryItemDocumentTimelineReportData> GetDocumentTimelineReportData(DateTime startDate, DateTime endDate, bool useDateRange, IEnumerable<int> ignoreFileTypes)
        {
            // The ignored file types are written into the SQL text as a comma-separated list and
            // used by both branches.
            string ignoreFileTypesAsString = string.Join(", ", ignoreFileTypes.Select(x => x.ToString()));
            // Style 112 formats a date as yyyymmdd, and CHAR(6) keeps only yyyymm, so every item
            // in the same calendar month falls into one bucket.
            string query = @"
Select cust.Name, CustodianID, DateYM, 
Sum(CountOfEmails) as EmailCount, 
Sum(CountOfEdocs) as EDocumentCount, 
(Sum(CountOfEmails) + Sum(CountOfEdocs)) as TotalItems 

From(
Select CustodianID,
Convert(CHAR(6),[DateFilterUpperBound],112) as DateYM,
COUNT([Id]) as CountOfEmails,
0 as CountOfEDocs
from InventoryItems
Where MetaType = 1 
";
            // The range check also keeps items with a null date; those form a bucket whose DateYM
            // is null.
            if (useDateRange)
            {
                query += "    AND ([DateFilterUpperBound] BETWEEN @StartDate AND @EndDate OR [DateFilterUpperBound] is Null) ";
            }
            query = query + "    AND [FileType] NOT IN (" + ignoreFileTypesAsString + ") ";
            query += @"
Group by CustodianID, Convert(CHAR(6),[DateFilterUpperBound],112)
Union All
(Select CustodianID,
Convert(CHAR(6),[DateFilterUpperBound],112) as DateYM,
0 as CountOfEmails,
COUNT([Id]) as CountOfEDocs
from InventoryItems
Where MetaType = 0 
";

            // The document branch repeats the same date and type filters so both counts cover the
            // same set of items.
            if (useDateRange)
            {
                query += "    AND ([DateFilterUpperBound] BETWEEN @StartDate AND @EndDate OR [DateFilterUpperBound] is Null) ";
            }
            query = query + "    AND [FileType] NOT IN (" + ignoreFileTypesAsString + ") ";
            // The left join keeps custodian ids that have no Custodians row; rows are ordered by
            // custodian name and then month.
            query += @"
Group by CustodianID, Convert(CHAR(6),[DateFilterUpperBound],112))
) as tblResult Left Join Custodians as cust
On tblResult.CustodianID = cust.Id
Group by cust.Name, CustodianID, DateYM
Order by cust.Name, DateYM;
";
            // The date parameters are bound only when the range filter was added, because only
            // then does the SQL refer to them; the query runs with the long command timeout.
            return Qex.ReturnsCollection(ParseInventoryItemDocumentTimelineReportData)
                .WithText(query)
                .If(useDateRange, qex =>
                {
                    qex.AddDateTimeParameter("@StartDate", startDate)
                        .AddDateTimeParameter("@EndDate", endDate);
                })
                .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                .Execute();

            // DateYM is read with an empty-string default, so the null-date bucket comes back as
            // an empty string rather than null.
            InventoryItemDocumentTimelineReportData ParseInventoryItemDocumentTimelineReportData(DbDataReader r)
            {
                return new InventoryItemDocumentTimelineReportData
                {
                    Name = r.GetString("Name"),
                    CustodianID = r.GetInt32("CustodianID"),
                    DateYM = r.GetString("DateYM", String.Empty),
                    EmailCount = r.GetInt32("EmailCount"),
                    EDocumentCount = r.GetInt32("EDocumentCount"),
                    TotalItems = r.GetInt32("TotalItems")
                };
            }
        }

        /// <summary>
        /// GetGapAnalysisData
        /// </summary>
        /// 
        /// Gets the metadata for InventoryItems for use in Gap Analysis charting and reporting
        /// either for a particular custodian or an import session.  A valid value must be 
        /// supplied in either the custodianId parameter or the importSessionId parameter and
        /// the value of the other parameter must be null.
        /// 
        /// <param name="custodianId">A valid custodian ID or null</param>
        /// <param name="importSessionId">A valid import sesison ID or null</param>
        /// <returns>
        /// A collection of the MetaType, FamilyCount, FamilySize, and DateFilterUpperBound for use
        /// in gap analysis reports
        /// </returns>
        public ICollection<InventoryItem> GetGapAnalysisData(int custodianId, int importSessionId)
        {
            // Null family counts and sizes become 0; the date is read as non-nullable because the
            // WHERE below drops null dates.
            InventoryItem ParseGapAnalysisDataForInventoryItem(DbDataReader r)
            {
                return new InventoryItem
                {
                    MetaType = r.GetByte("MetaType"),
                    FamilyCount = r.GetInt32("FamilyCount", defaultValueIfNull: 0),
                    FamilySize = r.GetInt64("FamilySize", defaultValueIfNull: 0),
                    DateFilterUpperBound = r.GetDateTime("DateFilterUpperBound") // not nullable since we filter null dates out of results
                };
            }

            // The executor is created first and handed, with the template and both ids, to
            // CraftGapAnalysisQuery before Execute runs.
            CollectionQueryExecutor<InventoryItem> query = Qex.ReturnsCollection(ParseGapAnalysisDataForInventoryItem);
            // {0} sits between FROM and WHERE, and {1} comes right before the fixed conditions;
            // the rows kept are filterable items with a date whose month and year are above zero.
            CraftGapAnalysisQuery(query, @"
SELECT ii.[MetaType], ii.[FamilyCount], ii.[FamilySize], ii.[DateFilterUpperBound] 
FROM [dbo].[InventoryItems] ii
{0}
WHERE {1} ii.[IsFilterable] = 1 AND ii.[DateFilterUpperBound] IS NOT NULL AND MONTH(ii.[DateFilterUpperBound]) > 0 AND YEAR(ii.[DateFilterUpperBound]) > 0
", custodianId, importSessionId);

            return query.Execute();
        }

        /// <summary>
        /// Gap-analysis rows that cannot be placed on a timeline: the date is null or has a zero
        /// month or year. This set is the opposite of GetGapAnalysisData's date test, but unlike
        /// that method it does not require IsFilterable.
        /// </summary>
        public ICollection<InventoryItem> GetGapAnalysisDataNullDates(int custodianId, int importSessionId)
        {
            // Only the type and family size are read here; FamilySize has no null default, unlike
            // the dated variant.
            InventoryItem ParseGapAnalysisDataForInventoryItem(DbDataReader r)
            {
                return new InventoryItem
                {
                    MetaType = r.GetByte("MetaType"),
                    FamilySize = r.GetInt64("FamilySize"),
                };
            }

            CollectionQueryExecutor<InventoryItem> query = Qex.ReturnsCollection(ParseGapAnalysisDataForInventoryItem);
            // Same template layout as the dated query, so CraftGapAnalysisQuery receives the {0}
            // and {1} placeholders in the same places.
            CraftGapAnalysisQuery(query, @"
SELECT ii.[MetaType], ii.[FamilySize] 
FROM [dbo].[InventoryItems] ii
{0}
WHERE {1} (ii.[DateFilterUpperBound] IS NULL OR MONTH(ii.[DateFilterUpperBound]) = 0 OR YEAR(ii.[DateFilterUpperBound]) = 0)
", custodianId, importSessionId);

            return query.Execute();
        }
    }
}
