/*
 * Stores tags and reads them back in SQL Server through the shared QueryExecutor, and records each
 * change through IAuditRepository. A tag reaches an inventory item in one of two ways. The first
 * is a direct row in InventoryItemTags, where IsTagged 1 applies the tag; RemoveTag writes
 * IsTagged 0 rows for items that had no row. The second is a group row in InventoryGroupTags,
 * which ties a tag to a saved search or an exception type. The burn methods copy group-derived
 * pairs into direct rows. Most writes use OUTPUT clauses, so the rows that really changed are
 * parsed by the static Parse* readers and passed to the audit helpers. Large inputs are split into
 * batches: 2000 IDs per statement when IDs are inlined as text, and 10000 per table-valued
 * parameter.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Sql.SqlServer;
using IXVARO.EdaData;
using IXVARO.EdaData.Tagging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using IXVARO.EdaData.Audit;

namespace IXVARO.EdaRepository.CaseRepos
{
    /// <summary>
    /// Every method sends its own statement through Qex and holds no per-call state, so the only
    /// state shared between calls is the two injected collaborators.
    /// </summary>
    internal sealed class TagRepository : ITagRepository
    {
        /// <summary>
        /// Audit sink used for every change. Item-level and group-level changes queue entries and
        /// then flush them with SaveAll. A single tag created or renamed is written with AddAudit.
        /// </summary>
        private readonly IAuditRepository Audit;
        /// <summary>
        /// Builder-style executor used for every query. Each call chain picks a result shape
        /// (ReturnsScalar, ReturnsCollection, ReturnsNothing or AsBulkCopy), adds SQL and
        /// parameters, and ends with Execute.
        /// </summary>
        private readonly QueryExecutor Qex;
        /// <summary>
        /// Message for InvalidTagException when an ID is negative.
        /// </summary>
        private static readonly string InvalidTagErrorMessage = "The tag is not a valid tag.";
        /// <summary>
        /// Message for InvalidTagException when a list of tag IDs is null or empty.
        /// </summary>
        private static readonly string MissingTagErrorMessage = "One or more valid tags must be specified.";
        /// <summary>
        /// Full type name of Tag, recorded as the audited object type for tag create, rename and
        /// delete entries. Item and group audits use the literal strings "InventoryItem",
        /// "SavedSearch" and "EdaExceptionType" instead.
        /// </summary>
        private static readonly string TagTypeName = typeof(Tag).ToString();

        public TagRepository(QueryExecutor qex, IAuditRepository audit)
        {
            this.Qex = qex;
            this.Audit = audit;
        }

        #region Attach tags to items.

        /// <summary>
        /// Links one tag to several exception types by inserting InventoryGroupTags rows, then
        /// audits only the rows the insert actually produced.
        /// </summary>
        public void AddTagToExceptionTypes(IEnumerable<ExceptionTypeInfo> exceptionTypes, Tag tag)
        {

            // Throws InvalidTagException for a negative tag ID before any SQL is built.
            ValidateTagIsValid(tag);

            // The counter only decides whether a UNION separator goes before the next SELECT, so
            // the first SELECT gets none and every later one does.
            var i = 1;
            var sb = new StringBuilder();
            foreach (var exceptionType in exceptionTypes)
            {
                if (i > 1)
                {
                    // UNION, not UNION ALL, also folds identical rows, so an exception type passed
                    // twice yields one candidate row.
                    sb.AppendLine("UNION");
                }
                // Each exception type becomes a one-row SELECT of literal values. With value 4 and
                // name O'Neil and tag 9, the row reads SELECT 'Exception' AS GroupType, 4 AS
                // GroupID, 'O''Neil' AS GroupName, 9 AS TagID.
                sb.Append("SELECT 'Exception' AS GroupType, ");
                sb.Append(exceptionType.ExceptionTypeValue);
                sb.Append(" AS GroupID, '");
                // Doubling single quotes keeps a name that contains an apostrophe inside its SQL
                // string literal.
                sb.Append(exceptionType.ExceptionTypeName?.Replace("'", "''"));
                sb.Append("' AS GroupName, ");
                sb.Append(tag.ID);
                sb.AppendLine(" AS TagID");
                i++;
            }

            // The NOT EXISTS filter skips any (GroupType, GroupID, TagID) triple that is already
            // stored. Calling this twice therefore inserts nothing the second time, and OUTPUT
            // returns only the new rows.
            string sql = @"
WITH NewExc ([GroupType], [GroupID], [GroupName], TagID)
AS ( 
__QUERIES__
)
INSERT INTO InventoryGroupTags (GroupType, GroupID, GroupName, TagID)
OUTPUT INSERTED.ID, INSERTED.GroupType, INSERTED.TagID, INSERTED.GroupID, INSERTED.GroupName
SELECT GroupType, GroupID, GroupName, TagID FROM NewExc 
WHERE NOT EXISTS 
 ( SELECT 1 
 FROM InventoryGroupTags igt 
 WHERE igt.GroupType = NewExc.GroupType 
    AND igt.GroupID = NewExc.GroupID
    AND igt.TagID = NewExc.TagID) 
".Replace("__QUERIES__", sb.ToString());

            // ParseInventoryGroupTag reads the five OUTPUT columns by name, so the OUTPUT list
            // must keep ID, GroupType, TagID, GroupID and GroupName.
            var newTags = Qex
                .ReturnsCollection(ParseInventoryGroupTag)
                .WithText(sql)
                .Execute();

            // Only newly inserted links are audited. Links that were already present produce no
            // audit entry.
            AuditTagModification(tag, newTags, "EdaExceptionType", AuditAction.InventoryGroupTaggedAdd);
        }

        /// <summary>
        /// Tags every filtered-family item whose source belongs to the import session, inside one
        /// server-side batch, and returns how many tag rows were inserted or switched to tagged.
        /// Unlike AddTagToInventoryItems, it queues no audit entries.
        /// </summary>
        public int AddTagToImportSessionItems(int importSessionId, Tag tag)
        {

            ValidateTagIsValid(tag);

            // The T-SQL walks item IDs in ascending keyset pages of 10000: each pass takes IDs
            // above @LastId, merges them, then moves @LastId to the page maximum. ORDER BY ii.Id
            // makes TOP take the lowest remaining IDs, so no ID is skipped or revisited. For 25000
            // matching items the passes hold 10000, 10000 and 5000 IDs, and a fourth, empty pass
            // breaks the loop. @@ROWCOUNT after the MERGE counts both inserts and IsTagged 0-to-1
            // updates.
            var sql = @"
DECLARE @BatchSize INT = 10000;
DECLARE @LastId INT = 0;
DECLARE @TotalRows INT = 0;
DECLARE @InventoryItemIds dbo.IntList;

WHILE 1 = 1
BEGIN
    -- Populate the table variable with the current batch of item IDs
    INSERT INTO @InventoryItemIds ([Value])
    SELECT TOP (@BatchSize) ii.Id
    FROM [InventoryItems] ii
    INNER JOIN [Sources] s ON s.[Id] = ii.[SourceId]
    WHERE ii.Id > @LastId
        AND ii.[IsFilteredFamily] = 1
        AND s.[ImportSessionId] = @importSessionId
    ORDER BY ii.Id;

    -- Exit the loop if no more records to process
    IF @@ROWCOUNT = 0
        BREAK;

    -- Get the maximum InventoryItemID from the current batch
    SELECT @LastId = MAX(Value) FROM @InventoryItemIds;

    -- Perform the MERGE operation using the table variable
    MERGE [InventoryItemTags] AS target
    USING @InventoryItemIds AS source
        ON target.TagID = @tagId
        AND target.InventoryItemID = source.Value
    WHEN NOT MATCHED BY TARGET THEN
        INSERT (TagID, InventoryItemID, IsTagged)
        VALUES (@tagId, source.Value, 1)
    WHEN MATCHED AND target.IsTagged = 0 THEN
        UPDATE SET IsTagged = 1;

    SET @TotalRows += @@ROWCOUNT;

    -- Clear the table variable for the next batch
    DELETE FROM @InventoryItemIds;
END

SELECT @TotalRows;
";
            // The 300 timeout leaves room for the loop over a large session. The SELECT @TotalRows
            // at the end of the script is the scalar returned.
            return Qex.ReturnsScalar<int>()
                .WithText(sql)
                .AddIntParameter("@tagId", tag.ID)
                .AddIntParameter("@importSessionId", importSessionId)
                .WithTimeout(300)
                .Execute();
        }

        public int AddTagToSourceItems(IEnumerable<int> sourceIds, Tag tag)
        {

            ValidateTagIsValid(tag);

            var sql = @"
DECLARE @BatchSize INT = 10000;
DECLARE @LastId INT = 0;
DECLARE @TotalRows INT = 0;
DECLARE @InventoryItemIds dbo.IntList;

WHILE 1 = 1
BEGIN
    -- Populate the table variable with the current batch of item IDs
    INSERT INTO @InventoryItemIds ([Value])
    SELECT TOP (@BatchSize) ii.Id
    FROM [InventoryItems] ii
    INNER JOIN @SourceIds s ON s.[Value] = ii.[SourceId]
    WHERE ii.Id > @LastId
        AND ii.[IsFilteredFamily] = 1
    ORDER BY ii.Id;

    -- Exit the loop if no more records to process
    IF @@ROWCOUNT = 0
        BREAK;

    -- Get the maximum InventoryItemID from the current batch
    SELECT @LastId = MAX(Value) FROM @InventoryItemIds;

    -- Perform the MERGE operation using the table variable
    MERGE [InventoryItemTags] AS target
    USING @InventoryItemIds AS source
        ON target.TagID = @tagId
        AND target.InventoryItemID = source.Value
    WHEN NOT MATCHED BY TARGET THEN
        INSERT (TagID, InventoryItemID, IsTagged)
        VALUES (@tagId, source.Value, 1)
    WHEN MATCHED AND target.IsTagged = 0 THEN
        UPDATE SET IsTagged = 1;

    SET @TotalRows += @@ROWCOUNT;

    -- Clear the table variable for the next batch
    DELETE FROM @InventoryItemIds;
END

SELECT @TotalRows;
";
            return Qex.ReturnsScalar<int>()
                .WithText(sql)
                .AddIntParameter("@tagId", tag.ID)
                .AddIntListParameter("@SourceIds", sourceIds)
                .WithTimeout(300)
                .Execute();
        }

        /// <summary>
        /// Tags an explicit set of item IDs in chunks of 10000 and returns three counts: IDs
        /// supplied, IDs that exist in InventoryItems, and rows newly inserted or switched to
        /// tagged. Each newly tagged item is queued for audit, and everything is flushed once at
        /// the end.
        /// </summary>
        public AddTagResults AddTagToInventoryItems(
            ICollection<int> inventoryItemIds,
            Tag tag)
        {

            ValidateTagIsValid(tag);
            // A null or empty collection returns all-zero results before any logging, SQL or audit
            // work.
            if (inventoryItemIds.IsNullOrEmpty())
            {
                return new AddTagResults(totalNumberOfIds: 0, numberOfValidIds: 0, numberOfNewlyTaggedIds: 0);
            }

            VELMELIA.Logging.Log.Info(
                $"Tagging - Start adding tagID: {tag.ID.ToString()}, tagName: {tag.Name}, input documents count: {inventoryItemIds.Count}");
            var affectedItems = 0;
            var taggedItems = 0;

            // Converted once because every audit entry stores the tag ID as its value string.
            var sTagId = tag.ID.ToString();

            // do it in batches of 10k
            foreach (var inventoryItemIdChunk in inventoryItemIds.Batch(10000))
            {
                // The batch has two statements. The first returns the count of supplied IDs that
                // exist. The MERGE then inserts missing rows and flips IsTagged 0 rows to 1, and
                // its OUTPUT lists every affected item ID. EXISTS makes repeated IDs count once:
                // for a chunk [5, 5, 99] where 99 does not exist and 5 has no tag row, the valid
                // count is 1 and one ID is output.
                var sql = @"
-- First result: Count of valid Ids
SELECT COUNT(*) AS ValidIdCount
FROM InventoryItems ii
WHERE EXISTS (
    SELECT 1
    FROM @InventoryItemIds ids
    WHERE ids.Value = ii.Id
);

-- Second result: Tagged Ids 
MERGE [InventoryItemTags] AS target
USING (
    SELECT ii.Id AS InventoryItemID
    FROM InventoryItems ii
    WHERE EXISTS (
        SELECT 1
        FROM @InventoryItemIds ids
        WHERE ids.Value = ii.Id
    )
) AS source
    ON target.TagID = @tagId
    AND target.InventoryItemID = source.InventoryItemID
WHEN NOT MATCHED BY TARGET THEN
    INSERT (TagID, InventoryItemID, IsTagged)
    VALUES (@tagId, source.InventoryItemID, 1)
WHEN MATCHED AND target.IsTagged = 0 THEN
    UPDATE SET IsTagged = 1
OUTPUT INSERTED.InventoryItemID;
";
                // ParseTagResult needs the reader to be on the first row of the count result when
                // it is called, because it reads that value before moving to the MERGE output.
                var (affectedItemsBatch, itemsGettingTaggedList) = Qex.ReturnsScalar(ParseTagResult)
                    .WithText(sql)
                    .AddIntListParameter("@InventoryItemIds", inventoryItemIdChunk)
                    .AddIntParameter("@tagId", tag.ID)
                    .Execute();

                // Valid and tagged counts are summed over all chunks. The total-IDs figure is
                // taken from the input collection's Count, so it includes duplicates and IDs that
                // do not exist.
                affectedItems += affectedItemsBatch;
                taggedItems += itemsGettingTaggedList.Count;

                // Items that were already tagged do not appear in the OUTPUT, so they get no audit
                // entry.
                foreach (var inventoryId in itemsGettingTaggedList)
                {
                    Audit.QueueAudit(AuditAction.InventoryItemTaggedAdd, "InventoryItem", inventoryId, string.Empty,
                        sTagId, valueData: tag.Name);
                }
            }

            var inventoryTotal = inventoryItemIds.Count;
            VELMELIA.Logging.Log.Info(
               $"Tagging - Finished adding tagID: {tag.ID}, tagName: {tag.Name}, affected documents count: {taggedItems}");
            VELMELIA.Logging.Log.Info("Tagging - Start auditing affected documents");
            // One SaveAll after all chunks writes every queued entry together, rather than one
            // save per chunk.
            Audit.SaveAll();
            VELMELIA.Logging.Log.Info("Tagging - Finished auditing affected documents");

            return new AddTagResults(totalNumberOfIds: inventoryTotal, numberOfValidIds: affectedItems, numberOfNewlyTaggedIds: taggedItems);
        }

        /// <summary>
        /// Parse result from a query that returns counts from 2 different queries.
        /// next result is a list of ids (result returns first result as a count then nextResult its a list).
        /// </summary>
        private (int Count, List<int> Ids) ParseTagResult(System.Data.Common.DbDataReader reader)
        {
            // Reads the count from column 0 of the current row of the first result set, then
            // advances with NextResult and collects column 0 of each row in the second set. If the
            // second set is empty, the list comes back empty.
            var (count, changedIds) = (reader.GetInt32(0), new List<int>());
            reader.NextResult();
            while (reader.Read())
            {
                changedIds.Add(reader.GetInt32(0));
            }

            return (count, changedIds);
        }


        /// <summary>
        /// Links a tag to saved searches, 2000 IDs per statement, then audits the links that were
        /// actually inserted.
        /// </summary>
        public void AddTagToSearches(IEnumerable<int> searchIds, Tag tag)
        {

            ValidateTagIsValid(tag);

            var searches = searchIds.ToList();
            var newTags = new List<InventoryGroupTag>();

            //do it in batches of 2k
            var start = 0;
            // The first batch is the whole list when it holds 2000 or fewer, otherwise 2000. An
            // empty list gives 0, so the loop never runs and only an empty audit flush follows.
            int batchSize = (searches.Count > 2000 ? 2000 : searches.Count);

            while (start < searches.Count)
            {
                var batchSearchIds = searches.GetRange(start, batchSize);
                // IDs are ints, so the joined text contains only digits and commas, as in 3,17,42.
                string concatIds = string.Join(",",
                    (from search in batchSearchIds
                     select search.ToString()));

                // Placeholder {0} is the quoted enum name of Search, and {1} is the tag ID.
                // Selecting from SavedSearches means IDs with no saved search are silently
                // dropped. NOT EXISTS prevents a second link for the same search and tag.
                // GroupName is stored as an empty string.
                string sql = string.Format(@"
INSERT INTO InventoryGroupTags (GroupType, GroupID, GroupName, TagID)
OUTPUT INSERTED.ID, INSERTED.GroupType, INSERTED.TagID, INSERTED.GroupID, INSERTED.GroupName
SELECT {0} AS [GroupType], ss.ID AS [GroupID], '' AS [GroupName], {1} AS TagID
FROM SavedSearches ss
WHERE ss.ID IN (__IDS__)
  AND NOT EXISTS (
    SELECT 1 
    FROM InventoryGroupTags igt 
    WHERE igt.GroupType = {0}
        AND igt.GroupID = ss.ID
        AND igt.TagID = {1})
", InventoryGroupTagType.Search.ToString().WrapString("'"), tag.ID.ToString());

                // The ID list is spliced in after string.Format has already run.
                sql = sql.Replace("__IDS__", concatIds);
                var newTag = Qex
                    .ReturnsCollection(ParseInventoryGroupTag)
                    .WithText(sql)
                    .WithEstimatedNumberReturnedRows(batchSize)
                    .Execute();
                newTags.AddRange(newTag);

                start = start + batchSize;
                // Moves to the next window and shrinks the last batch to what remains. For 4500
                // searches the batches are 2000, 2000 and 500; batchSize then becomes 0 and start
                // equals the count, which ends the loop.
                batchSize = (start + 2000 > searches.Count ? searches.Count - start : 2000);
            }

            AuditTagModification(tag, newTags, "SavedSearch", AuditAction.InventoryGroupTaggedAdd);
        }

        /// <summary>
        /// Applies and removes direct tags on every item in one saved search's stored results,
        /// optionally spreading to whole families. It returns early when both lists are empty. It
        /// writes no audit entries, and either list may be enumerated more than once.
        /// </summary>
        public void BulkTagSearchResults(int savedSearchId, IEnumerable<int> tagIdsToApply, IEnumerable<int> tagIdsToRemove, bool applyToAllFamilyMembers = false)
        {
            if (!tagIdsToApply.Any() && !tagIdsToRemove.Any())
            {
                return;
            }

            if (tagIdsToApply.Any())
            {
                // In the family variant, each result item is expanded to every item with the same
                // FamilyPid that has IsFilteredFamily 1, and that set is crossed with each tag to
                // apply. GROUP BY leaves one row per (tag, item) pair. This matters because a
                // MERGE fails when several source rows match the same target row, which happens
                // when two results share a family. Both variants insert missing rows as tagged and
                // flip IsTagged 0 rows to 1.
                string sql = applyToAllFamilyMembers
                    ? @"
;WITH FilteredItems AS (
    SELECT Id, FamilyPid
    FROM InventoryItems
    WHERE IsFilteredFamily = 1
),
SearchBase AS (
    SELECT II.Id AS InventoryItemID, T.Value AS TagID
    FROM SavedSearchResults SSR
    JOIN InventoryItems FPI ON SSR.InventoryItemID = FPI.Id
    JOIN FilteredItems II ON II.FamilyPid = FPI.FamilyPid
    CROSS JOIN @TagIds AS T
    WHERE SSR.SavedSearchID = @SearchId
    GROUP BY T.Value, II.Id
)
MERGE InventoryItemTags AS target
USING SearchBase AS source
ON target.TagID = source.TagID AND target.InventoryItemID = source.InventoryItemID
WHEN MATCHED AND target.IsTagged = 0 THEN
    UPDATE SET target.IsTagged = 1
WHEN NOT MATCHED THEN
    INSERT (TagID, InventoryItemID, IsTagged)
    VALUES (source.TagID, source.InventoryItemID, 1);
"
                    : @"
MERGE InventoryItemTags AS target
USING (
    SELECT T.Value AS TagID, SSR.InventoryItemID
    FROM SavedSearchResults SSR
    CROSS JOIN @TagIds AS T
    WHERE SSR.SavedSearchID = @SearchId
) AS source
ON target.TagID = source.TagID AND target.InventoryItemID = source.InventoryItemID
WHEN MATCHED AND target.IsTagged = 0 THEN
    UPDATE SET target.IsTagged = 1
WHEN NOT MATCHED THEN
    INSERT (TagID, InventoryItemID, IsTagged)
    VALUES (source.TagID, source.InventoryItemID, 1);
";

                Qex.ReturnsNothing()
                    .WithText(sql)
                    .AddIntParameter("@SearchId", savedSearchId)
                    .AddIntListParameter("@TagIds", tagIdsToApply)
                    .Execute();
            }

            if (tagIdsToRemove.Any())
            {
                // Removal deletes only IsTagged 1 rows, so explicit IsTagged 0 rows stay. The
                // family variant matches every item sharing a FamilyPid with a result and does not
                // filter on IsFilteredFamily, unlike the apply branch.
                string sql = applyToAllFamilyMembers
                    ? @"
DELETE IT
FROM InventoryItemTags IT
WHERE EXISTS (
    SELECT 1
    FROM SavedSearchResults SSR
    JOIN InventoryItems FPI ON SSR.InventoryItemID = FPI.Id
    JOIN InventoryItems II ON II.FamilyPid = FPI.FamilyPid
    WHERE SSR.SavedSearchID = @SearchId
      AND II.Id = IT.InventoryItemID
)
AND EXISTS (
    SELECT 1 FROM @TagIds T WHERE T.Value = IT.TagID
)
AND IT.IsTagged = 1;
"
                    : @"
DELETE IT
FROM InventoryItemTags IT
WHERE EXISTS (
    SELECT 1
    FROM SavedSearchResults SSR
    WHERE SSR.SavedSearchID = @SearchId
      AND SSR.InventoryItemID = IT.InventoryItemID
)
AND EXISTS (
    SELECT 1 FROM @TagIds T WHERE T.Value = IT.TagID
)
AND IT.IsTagged = 1;
";

                Qex.ReturnsNothing()
                    .WithText(sql)
                    .AddIntParameter("@SearchId", savedSearchId)
                    .AddIntListParameter("@TagIds", tagIdsToRemove)
                    .Execute();
            }
        }

        /// <summary>
        /// Writes one InventoryItemTags row per item ID, with the given tag and IsTagged true. It
        /// uses bulk copy in batches of 5000. Unlike the MERGE-based methods, it does not look at
        /// rows that already exist.
        /// </summary>
        public void BurnInventoryItemTags(IEnumerable<int> inventoryItemsToBurn, int tagId)
        {
            IList<InventoryItemTag> inventoryItemsTags = inventoryItemsToBurn
                .Select(x => new InventoryItemTag(tagId, x, true))
                .ToList();

            Qex.AsBulkCopy()
            .WithDestinationTableName("[dbo].[InventoryItemTags]")
            .WithBatchSize(5000)
            .WithTimeout(300)
            .Execute(new InventoryItemTagCustomDataReader(inventoryItemsTags));
        }

        /// <summary>
        /// Copies group-derived tag assignments for the given tags from TaggedGroupItems_View into
        /// InventoryItemTags. It adds only (tag, item) pairs that have no direct row yet.
        /// </summary>
        public void BurnTagItems(IList<Tag> tagsToBurn)
        {

            var scriptTagIds = string.Join(",",
                (from tag in tagsToBurn
                 select tag.ID.ToString()));

            // ROW_NUMBER keeps one view row per (TagID, InventoryItemID). Ordering by IsTagged
            // puts false first, so if the view yields both (3, 10, 1) and (3, 10, 0), the inserted
            // row carries IsTagged 0. The INSERT has no column list, so the three selected values
            // map by position to the table's columns.
            string sql = @"WITH CTE AS
(
    SELECT TagID, InventoryItemID, IsTagged,
           RN = ROW_NUMBER() OVER (PARTITION BY TagID, InventoryItemID ORDER BY TagID, InventoryItemID, IsTagged)
    FROM TaggedGroupItems_View
    WHERE TagID IN (__IDS__)
)
INSERT INTO InventoryItemTags
SELECT Items.TagID, Items.InventoryItemID, Items.IsTagged
FROM CTE Items
WHERE RN = 1
  AND NOT EXISTS (SELECT 1 FROM InventoryItemTags it
                  WHERE it.TagID = Items.TagID
                    AND it.InventoryItemID = Items.InventoryItemID)
".Replace("__IDS__", scriptTagIds);

            Qex
            .ReturnsNothing()
            .WithText(sql)

            .Execute();
        }

        //insert any tags from saved search to documents that don't have them
        public void BurnTagsForSearch(int savedSearchId)
        {
            string sql = @"
WITH CTE AS
(
    SELECT TagID, InventoryItemID, IsTagged
    FROM TaggedGroupItems_View
    WHERE GroupType = @GROUP_TYPE
      AND GroupID = @GROUP_ID
)
INSERT INTO InventoryItemTags
SELECT Items.TagID, Items.InventoryItemID, Items.IsTagged
FROM CTE Items
WHERE NOT EXISTS (SELECT 1 FROM InventoryItemTags it
                  WHERE it.TagID = Items.TagID
                    AND it.InventoryItemID = Items.InventoryItemID)
";
            Qex
            .ReturnsNothing()
            .WithText(sql)
            .AddStringParameter("@GROUP_TYPE", InventoryGroupTagType.Search.ToString())
            .AddIntParameter("@GROUP_ID", savedSearchId)
            .Execute();
        }

        #endregion

        #region CRUD tags

        /// <summary>
        /// Inserts a tag with default columns (empty description, zero counts and sizes, Exclude
        /// and Export off, IncludeTagWithExport on), returns the parsed OUTPUT row, and then audits
        /// the creation.
        /// </summary>
        public Tag CreateTag(string tagName)
        {
            Tag newTag;
            try
            {
                newTag = Qex.ReturnsScalar(ParseTag)
                    .WithText(@"
INSERT INTO Tags (Name, Description, Exclude, Export, IncludeTagWithExport, Count, CountFiltered, FamilyCount, Size, FamilySize) 
OUTPUT INSERTED.ID, INSERTED.Name, INSERTED.Description, INSERTED.Count, INSERTED.CountFiltered, INSERTED.FamilyCount, INSERTED.Size, INSERTED.FamilySize
VALUES (@name, '', 0, 0, 1, 0, 0, 0, 0, 0)
")
                    .AddStringParameter("@name", tagName)
                    .Execute();
            }
            catch (DbException ex)
            {
                // A duplicate-key error becomes DuplicateTagNameException inside
                // HandleSqlException. Any other database error falls through to the bare throw,
                // which rethrows the original exception with its stack intact.
                HandleSqlException(ex);
                throw;
            }

            AuditTagChange(AuditAction.TagAdded, newTag?.ID ?? -100, newTag?.Name ?? "NullTag");

            return newTag;
        }
        /// <summary>
        /// Creates tags one at a time through CreateTag, so each one is also audited inside
        /// CreateTag. If a name is a duplicate, the loop stops with DuplicateTagNameException: tags
        /// created before it remain, and the batch audit below is not reached.
        /// </summary>
        public IList<Tag> CreateTags(IList<string> tagNames)
        {
            IList<Tag> newlyCreatedTags = new List<Tag>(tagNames.Count);

            foreach (var tagName in tagNames)
            {
                Tag returnTag = CreateTag(tagName);
                newlyCreatedTags.Add(returnTag);
            }

            AuditTagChanges(AuditAction.TagAdded, newlyCreatedTags);

            return newlyCreatedTags;
        }

        /// <summary>
        /// Deletes tags in three steps. It refuses the whole request if any ID has a review tag row
        /// with ReviewTagTypeId 1, then removes all review tag rows for the IDs, then deletes each
        /// tag and collects the rows that were really deleted for audit.
        /// </summary>
        public IList<Tag> DeleteTags(IList<int> tagIds)
        {
            string sIdsInList = string.Join(",",
                                (from id in tagIds
                                 select id.ToString()));

            #region check for review tags that are marked primary tags
            // Returns a name and source pair for every requested tag that has a ReviewTagTypeId 1
            // row. DISTINCT in the CTE collapses repeated review rows for the same tag.
            var sql = @$"
WITH CTE AS
(
    SELECT DISTINCT rt.TagId, 'Review' AS Source, rt.ReviewTagTypeId
    FROM review.ReviewTags rt
    WHERE rt.TagId IN ( {sIdsInList} )
)
SELECT t.Name, s.Source
FROM Tags t, CTE as s
WHERE t.ID = s.TagId 
AND s.ReviewTagTypeId=1
";

            var checkingReviewSets = Qex
                .ReturnsCollection(dr => new TagChecker
                {
                    Name = dr.GetString("Name"),
                    Source = dr.GetString("Source")
                })
                .WithText(sql)
                .WithEstimatedNumberReturnedRows(tagIds.Count)
                .Execute();

            var reviewCount = checkingReviewSets.Count;
            // The message lists at most four shortened names and adds ",..." beyond that. With six
            // blocked tags it reads "The following 6 tags associated with Review set(s) cannot be
            // deleted: " followed by four names and ",...". Throwing here happens before any
            // delete runs.
            if (reviewCount > 0)
            {
                var progress = reviewCount == 1 ? "The following primary tag associated with Review set cannot be deleted: " :
                    $"The following {reviewCount.ToString()} tags associated with Review set(s) cannot be deleted: ";
                var tagList = string.Join(", ",
                   (from checker in checkingReviewSets.Take(4)
                    select FormatErrorTagName(checker.Name)));

                if (reviewCount > 4)
                {
                    tagList += ",...";
                }
                throw new DeleteTagException(progress + tagList);
            }
            #endregion

            var deletedTags = new List<Tag>();

            sql = "DELETE FROM [review].ReviewTags WHERE TagId IN (" + sIdsInList + ")";

            Qex.ReturnsNothing().WithText(sql).Execute();

            // Each tag is deleted separately. An ID with no tag returns null from ParseTag and is
            // left out of the result and the audit.
            foreach (var id in tagIds)
            {
                var deletedTag = Qex.ReturnsScalar(ParseTag)
                .WithText(
@"
DELETE FROM Tags 
OUTPUT DELETED.ID, DELETED.Name, DELETED.Description, DELETED.Count, DELETED.CountFiltered, DELETED.FamilyCount, DELETED.Size, DELETED.FamilySize
WHERE ID = @id ")
                .AddIntParameter("@id", id)
                .Execute();

                if (deletedTag != null)
                {
                    deletedTags.Add(deletedTag);
                }
            }
            AuditTagChanges(AuditAction.TagRemoved, deletedTags);
            return deletedTags;
        }
    

        /// <summary>
        /// Caps names at ten characters. Longer names keep their first seven characters plus "...":
        /// "Confidential" becomes "Confide...".
        /// </summary>
        private static string FormatErrorTagName(string tagName)
        {
            return tagName.Length <= 10 ? tagName : tagName.Substring(0, 7) + "...";
        }

        public ICollection<int> GetAllExcludedTagIds()
        {
            return Qex.ReturnsCollection<int>()
                .WithText("SELECT [Id] FROM [dbo].[Tags] WHERE [Exclude]=1")
                .Execute();
        }

        /// <summary>
        /// Reads every group link, for both saved searches and exception types, with no filter.
        /// </summary>
        public ICollection<InventoryGroupTag> GetAllInventoryGroupTags()
        {
            return Qex.ReturnsCollection(ParseInventoryGroupTag)
                .WithText("SELECT [ID], [GroupType], [TagID], [GroupID], [GroupName] FROM InventoryGroupTags")
                .Execute();
        }

        public ICollection<int> GetAllTagIdsWithExport()
        {
            return Qex.ReturnsCollection<int>()
                .WithText("SELECT [Id] FROM [dbo].[Tags] WHERE [Export]=1")
                .Execute();
        }

        public IList<Tag> GetAllTags()
        {
            return Qex.ReturnsCollection(ParseTag)
                .WithText("SELECT [ID], [Name], [Description], [Count], [CountFiltered], [FamilyCount], [Size], [FamilySize] FROM Tags")
                .Execute();
        }

        /// <summary>
        /// Computes live statistics for every tag that reaches at least one item; tags with no
        /// items are absent from the result. TaggedItems gathers item IDs from three sources:
        /// direct rows with IsTagged 1, links on saved searches that are not Deleted, and exception
        /// links matched on GroupName equal to the Exceptions ExceptionType. UNION ALL keeps
        /// duplicates at that stage.
        /// </summary>
        public IList<TagInfo> GetAllTagsInfo()
        {
            return Qex.ReturnsCollection(ParseTagInfo)
                .WithText(@"WITH TaggedItems AS (
    --Item Tags
    SELECT
        ti.InventoryItemID
       ,ti.TagID
    FROM
        InventoryItemTags ti
    WHERE ti.IsTagged = 1
                        
    UNION ALL

    --Group Tags - Saved Searches
    select ssr.InventoryItemID, igt.TagID
    from InventoryGroupTags igt 
        JOIN SavedSearches ss 
            ON igt.GroupID = ss.ID AND igt.GroupType = 'Search' AND ss.Status != 'Deleted'
        JOIN SavedSearchResults ssr ON ssr.SavedSearchID = ss.ID
    
    UNION ALL

    --Group Tags - Exceptions
    SELECT ex.InventoryID, igt.TagID
    FROM InventoryGroupTags igt
        JOIN Exceptions ex 
            ON igt.GroupName = ex.ExceptionType AND igt.GroupType = 'Exception'
),
TaggedItemsFamily AS (
    SELECT
        InventoryItemID
       ,FamilyPid
       ,TagID
       ,IsFiltered
       ,Size
       ,MIN(TagOrigin) AS TagOrigin
    FROM (
        SELECT
            ii.Id as InventoryItemID
           ,ii.FamilyPid
           ,ti.TagID
           ,parii.IsFilteredFamily AS IsFiltered
           ,ii.Size
           ,CASE WHEN ii.Id = ii.FamilyPid THEN 1 ELSE 2 END AS TagOrigin
        FROM InventoryItems ii
            JOIN InventoryItems parii ON parii.Id = ii.FamilyPid
            JOIN TaggedItems ti ON ii.Id = ti.InventoryItemID

        UNION ALL

        SELECT
            famii.Id AS InventoryItemID
           ,famii.FamilyPid
           ,ti.TagID
           ,famii.IsFilteredFamily AS IsFiltered
           ,famii.Size
           ,CASE WHEN famii.Id = famii.FamilyPid THEN 1 ELSE 2 END AS TagOrigin
        FROM InventoryItems famii
            JOIN InventoryItems famchild ON famchild.FamilyPid = famii.FamilyPid
            JOIN TaggedItems ti ON ti.InventoryItemID = famchild.Id
    ) TAGFAMILY
    GROUP BY InventoryItemID, FamilyPid, TagID, IsFiltered, Size
)
SELECT
    TagID
   ,t.Name AS TagName
   ,CAST(SUM(CASE WHEN TagOrigin = 1 THEN 1 ELSE 0 END) AS bigint) AS Count
   ,CAST(SUM(CASE WHEN TagOrigin = 1 AND
            IsFiltered = 1 THEN 1 ELSE 0 END) AS bigint) AS FilteredCount
   ,CAST(SUM(CASE WHEN IsFiltered = 1 THEN 1 ELSE 0 END) AS bigint) AS FamilyCount
   ,CAST(SUM(CASE WHEN TagOrigin = 1 AND
            IsFiltered = 1 THEN TaggedItemsFamily.Size ELSE 0 END) AS bigint) AS FilteredSize
   ,CAST(SUM(CASE WHEN IsFiltered = 1 THEN TaggedItemsFamily.Size ELSE 0 END) AS bigint) AS FamilySize
FROM TaggedItemsFamily
    JOIN Tags t ON t.id = TaggedItemsFamily.TagId
GROUP BY TagID, t.Name
ORDER BY TagID
").Execute();

        }

        /// <summary>
        /// Returns each tag that is directly applied (IsTagged 1) to any item in a family whose
        /// parent is listed in the export, once per tag and sorted by name.
        /// </summary>
        public ICollection<Tag> GetDistinctTagsForExportOrderByName(int exportId)
        {
            return Qex.ReturnsCollection(ParseTag)
                .WithText(@"
SELECT tagResults.[ID], tagResults.[Name], tagResults.[Description], tagResults.[Count], tagResults.[CountFiltered], tagResults.[FamilyCount], tagResults.[Size], tagResults.[FamilySize]
FROM (
    SELECT DISTINCT tags.[ID], tags.[Name], tags.[Description], tags.[Count], tags.[CountFiltered], tags.[FamilyCount], tags.[Size], tags.[FamilySize]
    FROM [Tags] AS tags
        INNER JOIN [InventoryItemTags] AS iit ON tags.[ID] = iit.[TagID]
        INNER JOIN [InventoryItems] AS ii ON iit.[InventoryItemID] = ii.[Id]
        INNER JOIN [ExportItems] AS ei ON ii.[FamilyPid] = ei.[InventoryItemID]
    WHERE (ei.[ExportID] = @exportId) AND (iit.[IsTagged] = 1)
) AS tagResults
ORDER BY tagResults.[Name]
")
                .AddIntParameter("@exportId", exportId)

                .Execute();
        }

        /// <summary>
        /// Returns one DocTagInfo per requested item, including items with no tags. The LEFT OUTER
        /// JOIN keeps those items, and ParseDocTagInfo marks their missing TagID as -1.
        /// </summary>
        public IList<DocTagInfo> GetDocTagInfo(IEnumerable<int> inventoryItemIds)
        {
            IEnumerable<(int Id, int TagID, string TagName)> docTagInfoRaw = Qex.ReturnsCollection(ParseDocTagInfo)
                .WithText(@"
SELECT [Ids].[Value] AS InventoryItemID, ti.TagID, ti.TagName
FROM @Ids [ids] LEFT OUTER JOIN TaggedItems_View ti
       ON ti.InventoryItemID = [ids].[Value]
ORDER BY InventoryItemID, TagID
")
                .AddIntListParameter("@Ids", inventoryItemIds)
                .WithEstimatedNumberReturnedRows(inventoryItemIds.Count())
                .Execute();

            return GetDocTagInfoList(docTagInfoRaw);
        }

        public IList<DocTagInfo> GetDocTagInfoForExport(int exportId)
        {
            IEnumerable<(int Id, int TagID, string TagName)> docTagInfoRaw = Qex.ReturnsCollection(ParseDocTagInfo)
                .WithText(@"
SELECT exp.InventoryItemID, ti.TagID, ti.TagName
FROM ExportItems exp LEFT OUTER JOIN TaggedItems_View ti
       ON ti.InventoryItemID = exp.InventoryItemID
WHERE exp.ExportID = @ExportId
ORDER BY InventoryItemID, TagID
")
                .AddIntParameter("@ExportId", exportId)
                .Execute();

            return GetDocTagInfoList(docTagInfoRaw);
        }

        /// <summary>
        /// Groups the raw rows by item ID and drops the -1 marker rows. An item whose only row is a
        /// marker ends up with an empty Tags list, and item 7 with tags 2 and 5 yields one
        /// DocTagInfo holding both.
        /// </summary>
        private static IList<DocTagInfo> GetDocTagInfoList(IEnumerable<(int Id, int TagID, string TagName)> docTagInfoRaw)
        {
            var docTagInfos =
                    (from entry in docTagInfoRaw
                     group new { entry.TagID, entry.TagName } by entry.Id into g
                     select new DocTagInfo(g.Key)
                     {
                         Tags =
                        (from t in g
                         where t.TagID != -1
                         select new Tag(t.TagName) { ID = t.TagID })
                            .ToList()
                     }).ToList();

            return docTagInfos;
        }

        /// <summary>
        /// Returns a single number that changes when rows are added or deleted: for 5 rows with a
        /// highest ID of 12 it returns 17, and for an empty table it returns 0 through COALESCE.
        /// </summary>
        public int GetGroupTagsChecksum()
        {
            return Qex
                .ReturnsScalar<int>()
                .WithText("SELECT COUNT(0) + COALESCE(MAX(ID),0) FROM InventoryGroupTags")
                .Execute();
        }
        public ICollection<InventoryItemTag> GetInventoryItemTags(int tagId)
        {
            return Qex.ReturnsCollection(ParseInventoryItemTag)
                .WithText("SELECT TagID, InventoryItemID, IsTagged FROM InventoryItemTags WHERE TagID = @tagId")
                .AddIntParameter("tagId", tagId)
                .Execute();
        }

        /// <summary>
        /// The query selects only TagID and InventoryItemID, filtered to IsTagged 1, so the parser
        /// that fixes IsTagged to true is used. Items are matched through families whose parent is
        /// in the export.
        /// </summary>
        public ICollection<InventoryItemTag> GetInventoryItemTagsForExport(int exportId)
        {
            return Qex.ReturnsCollection(ParseInventoryItemTagIsTaggedTrue)
                .WithText(@"
SELECT iit.[TagID], iit.[InventoryItemID]
FROM [InventoryItemTags] iit
INNER JOIN ([ExportItems] ei
    INNER JOIN [InventoryItems] ii ON ei.[InventoryItemID] = ii.[FamilyPid]) ON iit.[InventoryItemID] = ii.[Id]
WHERE iit.[IsTagged] = 1 AND ei.[ExportID] = @exportId
")
                .AddIntParameter("exportId", exportId)
                .Execute();
        }

        public Tag GetTag(int tagId)
        {
            return Qex.ReturnsScalar(ParseTag)
                .WithText(
@"
SELECT [ID], [Name], [Description], [Count], [CountFiltered], [FamilyCount], [Size], [FamilySize]
FROM Tags
WHERE ID = @id")
                .AddIntParameter("@id", tagId)
                .Execute();

        }

        /// <summary>
        /// Looks a tag up by exact name and returns whatever ParseTag yields for the single result.
        /// </summary>
        public Tag GetTag(string tagName)
        {
            return Qex.ReturnsScalar(ParseTag)
                .WithText(
@"
SELECT [ID], [Name], [Description], [Count], [CountFiltered], [FamilyCount], [Size], [FamilySize]
FROM Tags
WHERE Name = @name")
                .AddStringParameter("@name", tagName)
                .Execute();
        }

        public int GetTagCount()
        {
            return Qex.ReturnsScalar<int>()
                .WithText("SELECT COUNT(*) FROM Tags")
                .Execute();
        }

        /// <summary>
        /// Returns the GroupName of every exception-type link. When a tag is passed, only its links
        /// are returned.
        /// </summary>
        public IList<string> GetTaggedExceptionTypes(Tag tag = null)
        {
            string sql = @$"
SELECT GroupName
FROM InventoryGroupTags igt
WHERE igt.GroupType = {InventoryGroupTagType.Exception.ToString().WrapString("'")}
";
            if (tag != null)
            {
                sql += $" AND igt.TagID = {tag.ID}";
            }

            return Qex.ReturnsCollection<string>()
                .WithText(sql)
                .Execute();
        }

        /// <summary>
        /// Returns items in the tag's family view that have IsFiltered 1.
        /// </summary>
        public IList<int> GetTaggedFamilyInventoryItemIds(int tagId)
        {
            return Qex.ReturnsCollection<int>()
                .WithText(@"
SELECT tiv.InventoryItemID
FROM TaggedItemsFamily_View tiv
WHERE tiv.TagID = @id AND IsFiltered=1")
                .AddIntParameter("@id", tagId)
                .Execute();
        }

        /// <summary>
        /// Rejects a null or empty list and negative IDs before counting view rows for the given
        /// tags. The list is materialized first so the validation and the IN clause see the same
        /// values.
        /// </summary>
        public int GetTaggedFamilyInventoryItemIdsCount(IEnumerable<int> tagIds)
        {
            var tagIdList = tagIds.ToList();
            ValidateTagIds(tagIdList);

            var sql =
                $@"
SELECT count(tiv.InventoryItemID)
FROM TaggedItemsFamily_View tiv
WHERE tiv.TagID IN ({string.Join(",", tagIdList.Select(x => x.ToString()))}) AND IsFiltered=1";

            return Qex.ReturnsScalar<int>()
                .WithText(sql)
                .Execute();
        }

        /// <summary>
        /// Returns each item reached by any of the tags, once, through DISTINCT. Validation throws
        /// for an empty collection or any negative ID.
        /// </summary>
        public IList<int> GetTaggedInventoryItemIds(ICollection<int> tagIds)
        {
            ValidateTagIds(tagIds);

            IEnumerable<string> colTagPKs = tagIds.Select(tagId => tagId.ToString());
            string sql = "SELECT DISTINCT InventoryItemID FROM TaggedItems_View WHERE TagID IN (" + string.Join(",", colTagPKs) + ")";
            return Qex.ReturnsCollection<int>()
                .WithText(sql)
                .Execute();
        }

        /// <summary>
        /// The values passed in are validated and used as tag IDs in the IN clause. The result
        /// counts rows, not distinct items.
        /// </summary>
        public int GetTaggedInventoryItemIdsCount(IEnumerable<int> sourceIds)
        {
            var sourceIdList = sourceIds.ToList();
            ValidateTagIds(sourceIdList);

            var sql =
                $@"
SELECT count(InventoryItemID)
FROM TaggedItems_View
WHERE TagID IN ({string.Join(",", sourceIdList.Select(x => x.ToString()))})";

            return Qex.ReturnsScalar<int>()
                .WithText(sql)
                .Execute();
        }

        /// <summary>
        /// Returns the saved-search IDs from the list that have at least one tag link.
        /// </summary>
        public ICollection<int> GetTaggedSearchIds(IList<int> savedSearches)
        {
            return GetTaggedItemIds(InventoryGroupTagType.Search.ToString(), savedSearches);
        }

        /// <summary>
        /// Validates the ID, then returns only family parents, which are the rows where the item is
        /// its own FamilyPid.
        /// </summary>
        public IList<int> GetTaggedTopLevelInventoryItemIds(int tagId)
        {
            ValidateTagIsValid(tagId);

            return Qex.ReturnsCollection<int>()
                .WithText(@"
SELECT tiv.InventoryItemID
FROM TaggedItemsFamily_View tiv
WHERE tiv.TagID = @tagId
  AND tiv.InventoryItemID = tiv.FamilyPid
")
                .AddIntParameter("@tagId", tagId)
                .Execute();
        }

        /// <summary>
        /// Same per-tag aggregates as GetAllTagsInfo, computed from TaggedItemsFamily_View for a
        /// single tag.
        /// </summary>
        public TagInfo GetTagInfo(int tagId)
        {
            return Qex.ReturnsScalar(ParseTagInfo)
                .WithText(@"
SELECT TagID, TagName, 
       SUM(CASE WHEN TagOrigin = 1 THEN 1 ELSE 0 END) AS [Count],
       SUM(CASE WHEN TagOrigin = 1 AND IsFiltered = 1 THEN 1 ELSE 0 END) AS [FilteredCount],
       SUM(CASE WHEN IsFiltered = 1 THEN 1 ELSE 0 END) AS [FamilyCount],
       SUM(CASE WHEN TagOrigin = 1 AND IsFiltered = 1 THEN Size ELSE 0 END) AS [FilteredSize],
       SUM(CASE WHEN IsFiltered = 1 THEN Size ELSE 0 END) AS [FamilySize]
FROM TaggedItemsFamily_View
WHERE TagID = @id
GROUP BY TagID, TagName
ORDER BY TagID
")
                .AddIntParameter("@id", tagId)
                .Execute();
        }

        public ICollection<Tag> GetTags(IEnumerable<int> tagIds)
        {
            var sql = @$"
SELECT ID, Name, Description, Count, CountFiltered, FamilyCount, Size, FamilySize
FROM Tags
WHERE ID IN ({string.Join(",", tagIds.Select(x => x.ToString()))})
";
            return Qex.ReturnsCollection(ParseTag)
                .WithText(sql)
                .WithEstimatedNumberReturnedRows(tagIds.Count())
                .Execute();
        }

        /// <summary>
        /// Returns only rows with IsTagged 1 for the given items. IDs are joined directly into the
        /// IN list.
        /// </summary>
        public IEnumerable<InventoryItemTag> GetTagsForDocuments(IEnumerable<int> inventoryIdsInBatch)
        {
            var sql = $@"
SELECT [TagID], [InventoryItemID], [IsTagged]
FROM [dbo].[InventoryItemTags] it 
WHERE it.InventoryItemID IN ({string.Join(",", inventoryIdsInBatch)}) 
 AND it.IsTagged=1
";
            return Qex.ReturnsCollection(ParseInventoryItemTag)
                .WithText(sql)
                .WithEstimatedNumberReturnedRows(inventoryIdsInBatch.Count())
                .Execute();
        }

        /// <summary>
        /// Returns the tags linked to the exception type whose GroupID equals the given value.
        /// </summary>
        public IList<Tag> GetTagsForExceptionType(int exceptionTypeValue)
        {
            return Qex.ReturnsCollection(ParseTag)
                .WithText(@"
SELECT t.ID, t.Name, t.Description, t.Count, t.CountFiltered, t.FamilyCount, t.Size, t.FamilySize
FROM InventoryGroupTags igt, Tags t
WHERE igt.TagID = t.ID
  AND igt.GroupType = @groupType
  AND igt.GroupID = @groupId
")
                .AddStringParameter("@groupType", InventoryGroupTagType.Exception.ToString())
                .AddIntParameter("@groupId", exceptionTypeValue)

                .Execute();
        }

        /// <summary>
        /// Returns each tag that reaches any exported item, once through DISTINCT. The caller sets
        /// the command timeout.
        /// </summary>
        public IList<Tag> GetTagsForExport(int exportId, int timeout)
        {
            return Qex.ReturnsCollection(ParseTag)
                .WithText(@"
SELECT DISTINCT t.ID, t.Name, t.Description, t.Count, t.CountFiltered, t.FamilyCount, t.Size, t.FamilySize
FROM TaggedItems_View tiv
   JOIN Tags t ON tiv.TagID = t.ID
   JOIN ExportItems EI ON tiv.InventoryItemID = EI.InventoryItemID
WHERE EI.ExportID = @exportId
")
                .WithTimeout(timeout)
                .AddIntParameter("@exportId", exportId)
                .Execute();
        }

        public IList<Tag> GetTagsForInventoryItem(int inventoryItemId)
        {
            return Qex.ReturnsCollection(ParseTag)
                .WithText(@"
SELECT t.ID, t.Name, t.Description, t.Count, t.CountFiltered, t.FamilyCount, t.Size, t.FamilySize
FROM TaggedItems_View tiv, Tags t
WHERE tiv.InventoryItemID = @iid
  AND tiv.TagID = t.ID
")
                .AddIntParameter("@iid", inventoryItemId)

                .Execute();
        }

        public IList<Tag> GetTagsForSavedSearch(int searchId)
        {
            return Qex.ReturnsCollection(ParseTag)
                .WithText(@"SELECT t.ID, t.Name, t.Description, t.Count, t.CountFiltered, t.FamilyCount, t.Size, t.FamilySize
FROM InventoryGroupTags igt, Tags t
WHERE igt.TagID = t.ID
  AND igt.GroupType = @groupType
  AND igt.GroupID =  @groupId
")
                .AddStringParameter("@groupType", InventoryGroupTagType.Search.ToString())
                .AddIntParameter("@groupId", searchId)

                .Execute();
        }

        /// <summary>
        /// True when the saved search has at least one group-derived (tag, item) pair with no
        /// direct row. These are exactly the rows BurnTagsForSearch would insert.
        /// </summary>
        public bool HasUnburnedDocumentLevelTags(int savedSearchId)
        {
            string sql = $@"
WITH CTE AS
(
    SELECT TagID, InventoryItemID, IsTagged
    FROM TaggedGroupItems_View
    WHERE GroupType = @groupType
      AND GroupID = {savedSearchId.ToString()}
)
SELECT COUNT(*)
FROM CTE Items
WHERE NOT EXISTS (SELECT 1 FROM InventoryItemTags it
                  WHERE it.TagID = Items.TagID
                    AND it.InventoryItemID = Items.InventoryItemID)
";

            var results = Qex
                .ReturnsScalar<int>()
                .WithText(sql)
                .AddStringParameter("@groupType", InventoryGroupTagType.Search.ToString())
                .Execute();

            return results > 0;
        }

        /// <summary>
        /// True when at least one group link exists for the exception type's value.
        /// </summary>
        public bool IsExceptionTypeTagged(int exceptionTypeValue)
        {
            return NumTags(InventoryGroupTagType.Exception.ToString(), exceptionTypeValue) > 0;
        }

        public bool IsSavedSearchTagged(int savedSearchId)
        {
            return NumTags(InventoryGroupTagType.Search.ToString(), savedSearchId) > 0;
        }

        #endregion

        #region Remove tags from items.
        /// <summary>
        /// Removes a tag from items in batches of 2000 and audits every row that was inserted or
        /// deleted as a removal. An item with no row for the tag gets an IsTagged 0 row, an
        /// IsTagged 1 row is deleted, and an existing IsTagged 0 row is left alone.
        /// </summary>
        public void RemoveTag(IEnumerable<int> items, Tag tag)
        {

            ValidateTagIsValid(tag);

            var invItems = items.ToList();

            VELMELIA.Logging.Log.Info($"Tagging - Start removing tagID: {tag.ID.ToString()}, tagName: {tag.Name}, input documents count: {invItems.Count()}");
            var itemsGettingTagged = new List<InventoryItemTag>();
            var start = 0;
            int batchSize = (invItems.Count > 2000 ? 2000 : invItems.Count);
            while (start < invItems.Count)
            {
                var selectItems = invItems.GetRange(start, batchSize);
                string concatIds = string.Join(",",
                        (from inv in selectItems
                         select inv.ToString()));

                // The insert step comes first on purpose. An item that already has an IsTagged 1
                // row is skipped by NOT EXISTS and then deleted by the next statement. If the
                // delete ran first, the insert would then give that item an IsTagged 0 row. Only
                // IDs present in InventoryItems are inserted.
                string sql = @"WITH NEWITEMS (TagID, InventoryItemID, IsTagged)
AS (
SELECT {0} as TagID, Id, 0 as IsTagged
FROM InventoryItems ii
WHERE ii.Id IN ( __IDS__ )
)
INSERT INTO InventoryItemTags (TagID, InventoryItemID, IsTagged)
OUTPUT INSERTED.*
SELECT TagID, InventoryItemID, IsTagged
FROM NEWITEMS ni
WHERE NOT EXISTS
  ( SELECT 1
    FROM InventoryItemTags iit
    WHERE iit.TagID = ni.TagID
      AND iit.InventoryItemID = ni.InventoryItemID )
".Replace("__IDS__", concatIds);
                // The {0} placeholder is filled after the ID list is spliced in; the IDs contain
                // no braces, so Format touches only the tag ID.
                sql = string.Format(sql, tag.ID.ToString());

                // OUTPUT INSERTED.* is parsed by column name, so the table's TagID,
                // InventoryItemID and IsTagged columns must keep those names.
                var taggedItemsAdded = Qex
                    .ReturnsCollection(ParseInventoryItemTag)
                    .WithText(sql)
                    .WithEstimatedNumberReturnedRows(batchSize)
                    .Execute();

                itemsGettingTagged.AddRange(taggedItemsAdded);

                // Deletes only rows with IsTagged 1 for this tag among the batch's IDs.
                sql = @"DELETE InventoryItemTags 
OUTPUT DELETED.*
WHERE TagID = @tagId
  AND InventoryItemID IN ( __IDS__ )
  AND IsTagged = 1
".Replace("__IDS__", concatIds);

                var taggedItemsRemoved = Qex.ReturnsCollection(ParseInventoryItemTag)
                    .WithText(sql)
                    .AddIntParameter("@tagId", tag.ID)
                    .WithEstimatedNumberReturnedRows(batchSize)
                    .Execute();

                itemsGettingTagged.AddRange(taggedItemsRemoved);

                start = start + batchSize;
                batchSize = (start + 2000 > invItems.Count ? invItems.Count - start : 2000);
            }

            VELMELIA.Logging.Log.Info($"Tagging - Finished removing tagID: {tag.ID.ToString()}, tagName: {tag.Name}, affected documents count: {itemsGettingTagged.Count}");

            VELMELIA.Logging.Log.Info("Tagging - Start auditing affected documents");
            // Inserted and deleted rows are both audited as InventoryItemTaggedRemove, using each
            // row's own tag ID.
            foreach (var item in itemsGettingTagged)
            {
                Audit.QueueAudit(AuditAction.InventoryItemTaggedRemove, "InventoryItem", item.InventoryItemID, string.Empty, item.TagID.ToString()
                    , valueData: tag.Name);
            }

            Audit.SaveAll();
            VELMELIA.Logging.Log.Info("Tagging - Finished auditing affected documents");
        }

        /// <summary>
        /// Builds the same literal CTE as AddTagToExceptionTypes and deletes the matching group
        /// links, then audits each deleted row. Matching uses GroupType, TagID and GroupID;
        /// GroupName is not compared.
        /// </summary>
        public void RemoveTag(IEnumerable<ExceptionTypeInfo> exceptionTypes, Tag tag)
        {

            ValidateTagIsValid(tag);

            var i = 1;
            var sb = new StringBuilder();
            foreach (var exceptionType in exceptionTypes)
            {
                if (i > 1)
                {
                    sb.AppendLine("UNION");
                }
                sb.Append("SELECT 'Exception' AS GroupType, ");
                sb.Append(exceptionType.ExceptionTypeValue);
                sb.Append(" AS GroupID, '");
                sb.Append(exceptionType.ExceptionTypeName?.Replace("'", "''"));
                sb.Append("' AS GroupName, ");
                sb.Append(tag.ID.ToString());
                sb.AppendLine(" AS TagID");
                i++;
            }

            // OUTPUT DELETED.* returns every column of the deleted rows, which
            // ParseInventoryGroupTag reads by name.
            string sql = @"
WITH EXCS ([GroupType], [GroupID], [GroupName], TagID)
AS ( 
__QUERIES__
)
DELETE igts
OUTPUT DELETED.* 
FROM InventoryGroupTags igts, EXCS
WHERE igts.GroupType = EXCS.GroupType
  AND igts.TagID = EXCS.TagID
  AND igts.GroupID = EXCS.GroupID
".Replace("__QUERIES__", sb.ToString());

            var newTags = Qex
                .ReturnsCollection(ParseInventoryGroupTag)
                .WithText(sql)
                .Execute();

            AuditTagModification(tag, newTags, "EdaExceptionType", AuditAction.InventoryGroupTaggedRemove);
        }

        /// <summary>
        /// Deletes one tag's links to the given saved searches in batches of 2000, using the same
        /// windowing as AddTagToSearches, and audits the links that were actually removed.
        /// </summary>
        public void RemoveTagFromSearches(IEnumerable<int> searches, Tag tag)
        {

            ValidateTagIsValid(tag);

            var savedSearches = searches.ToList();
            var savedSearchTags = new List<InventoryGroupTag>();
            var start = 0;
            int batchSize = (savedSearches.Count > 2000 ? 2000 : savedSearches.Count);
            while (start < savedSearches.Count)
            {
                var searchesToRemove = savedSearches.GetRange(start, batchSize);
                string concatSearchIds = string.Join(",", searchesToRemove);

                var sql = @"
DELETE InventoryGroupTags
OUTPUT DELETED.ID, DELETED.GroupType, DELETED.TagID, DELETED.GroupID, DELETED.GroupName
WHERE GroupType = @groupType
  AND TagID = @tagId
  AND GroupID IN (__IDS__)
".Replace("__IDS__", concatSearchIds);

                var removedTags = Qex
                    .ReturnsCollection(ParseInventoryGroupTag)
                    .WithText(sql)
                    .AddStringParameter("@groupType", InventoryGroupTagType.Search.ToString())
                    .AddIntParameter("@tagId", tag.ID)
                    .WithEstimatedNumberReturnedRows(batchSize)
                    .Execute();

                savedSearchTags.AddRange(removedTags);

                start = start + batchSize;
                batchSize = (start + 2000 > savedSearches.Count ? savedSearches.Count - start : 2000);
            }

            AuditTagModification(tag, savedSearchTags, "SavedSearch", AuditAction.InventoryGroupTaggedRemove);
        }

        /// <summary>
        /// Renames a tag and returns its updated row. It returns null when no tag has the ID, and
        /// in that case nothing is audited. A name clash becomes DuplicateTagNameException through
        /// HandleSqlException.
        /// </summary>
        public Tag RenameTag(int tagId, string newTagName)
        {
            try
            {
                Tag newTag = Qex.ReturnsScalar(ParseTag)
                    .WithText(@"
UPDATE Tags
SET Name = @name
OUTPUT INSERTED.ID, INSERTED.Name, INSERTED.Description, INSERTED.Count, INSERTED.CountFiltered, INSERTED.FamilyCount, INSERTED.Size, INSERTED.FamilySize
WHERE ID = @id
")
                    .AddStringParameter("@name", newTagName)
                    .AddIntParameter("@id", tagId)
                    .Execute();

                if (newTag != null)
                {
                    AuditTagChange(AuditAction.TagRenamed, newTag.ID, newTag.Name);
                }

                return newTag;
            }
            catch (DbException ex)
            {
                HandleSqlException(ex);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Writes stored counts and sizes back, one UPDATE per tag. Counts go in as int parameters
        /// and sizes as long parameters, matching what ParseTag reads.
        /// </summary>
        public void UpdateTagsCounts(IList<Tag> updatedTags)
        {
            foreach (Tag tag in updatedTags)
            {
                Qex
                .ReturnsNothing()
                .WithText(@"
UPDATE Tags
SET Count = @count, CountFiltered = @countFiltered, FamilyCount = @familyCount, Size = @size, FamilySize = @familySize
WHERE ID = @id
")
                .AddIntParameter("@id", tag.ID)
                .AddIntParameter("@count", tag.Count)
                .AddIntParameter("@countFiltered", tag.CountFiltered)
                .AddIntParameter("@familyCount", tag.FamilyCount)
                .AddLongParameter("@size", tag.Size)
                .AddLongParameter("@familySize", tag.FamilySize)
                .Execute();
            }
        }

        /// <summary>
        /// Converts only duplicate-key errors. For any other error it returns normally, so the
        /// calling catch block rethrows the original exception.
        /// </summary>
        private static void HandleSqlException(DbException ex)
        {
            if (SqlExceptionHelper.Interpret(ex).IsDuplicateError())
            {
                throw new DuplicateTagNameException("Tag name already exists.", ex);
            }
        }
        /// <summary>
        /// TagID is read with -1 as the fallback for the NULL that the LEFT JOIN produces. TagName
        /// is read only when a real tag ID is present, so the null name is never read.
        /// </summary>
        private static (int Id, int TagID, string TagName) ParseDocTagInfo(DbDataReader reader)
        {
            var id = reader.GetInt32("InventoryItemID");
            var tagId = reader.GetInt32("TagID", -1);
            var tagName = (tagId == -1) ? null : reader.GetString("TagName");

            return (id, tagId, tagName);
        }

        /// <summary>
        /// GroupType is stored as the enum member's name and converted back with ToEnum.
        /// </summary>
        private static InventoryGroupTag ParseInventoryGroupTag(DbDataReader reader)
        {
            var id = reader.GetInt32("ID");
            var groupType = reader.GetString("GroupType");
            var tagId = reader.GetInt32("TagID");
            var groupId = reader.GetInt32("GroupID");
            var groupName = reader.GetString("GroupName");

            var it = new InventoryGroupTag
            {
                ID = id,
                GroupType = VELMELIA.GenUtils.Extensions.EnumExtensions.ToEnum<InventoryGroupTagType>(groupType),
                TagID = tagId,
                GroupID = groupId,
                GroupName = groupName
            };
            return it;
        }

        private static InventoryItemTag ParseInventoryItemTag(DbDataReader reader)
        {
            var tagId = reader.GetInt32("TagID");
            var inventoryItemId = reader.GetInt32("InventoryItemID");
            var tagged = reader.GetBoolean("IsTagged");

            return new InventoryItemTag(tagId, inventoryItemId, tagged);
        }

        /// <summary>
        /// Used when the query does not select IsTagged because it already filters to IsTagged 1.
        /// </summary>
        private static InventoryItemTag ParseInventoryItemTagIsTaggedTrue(DbDataReader reader)
        {
            var tagId = reader.GetInt32("TagID");
            var inventoryItemId = reader.GetInt32("InventoryItemID");

            return new InventoryItemTag(tagId, inventoryItemId, true);
        }

        /// <summary>
        /// Every query passed to this parser must return ID, Name, Description, Count,
        /// CountFiltered, FamilyCount, Size and FamilySize. The sizes are read as 64-bit values and
        /// the counts as 32-bit.
        /// </summary>
        private static Tag ParseTag(DbDataReader reader)
        {
            var id = reader.GetInt32("ID");
            var name = reader.GetString("Name");
            var description = reader.GetString("Description");
            var count = reader.GetInt32("Count");
            var countFiltered = reader.GetInt32("CountFiltered");
            var familyCount = reader.GetInt32("FamilyCount");
            var size = reader.GetInt64("Size");
            var familySize = reader.GetInt64("FamilySize");

            return new Tag(name)
            {
                ID = id,
                Description = description,
                Count = count,
                CountFiltered = countFiltered,
                FamilyCount = familyCount,
                Size = size,
                FamilySize = familySize
            };
        }

        /// <summary>
        /// Reads every aggregate as a 64-bit value, which is why GetAllTagsInfo casts its sums to
        /// bigint.
        /// </summary>
        private static TagInfo ParseTagInfo(DbDataReader reader)
        {
            var tagId = reader.GetInt32("TagID");
            var tagName = reader.GetString("TagName");
            var count = reader.GetInt64("Count");
            var filteredCount = reader.GetInt64("FilteredCount");
            var familyCount = reader.GetInt64("FamilyCount");
            var filteredSize = reader.GetInt64("FilteredSize");
            var familySize = reader.GetInt64("FamilySize");

            return new TagInfo
            {
                TagId = tagId,
                TagName = tagName,
                Count = count,
                FilteredCount = filteredCount,
                FamilyCount = familyCount,
                FilteredSize = filteredSize,
                FamilySize = familySize
            };
        }

        /// <summary>
        /// Null or empty input throws the missing-tag message. Otherwise the first negative ID
        /// throws the invalid-tag message. Zero passes.
        /// </summary>
        private static void ValidateTagIds(ICollection<int> tagIds)
        {
            if (tagIds == null || tagIds.Count == 0)
            {
                throw new InvalidTagException(MissingTagErrorMessage);
            }

            foreach (var id in tagIds)
            {
                ValidateTagIsValid(id);
            }
        }

        /// <summary>
        /// Only negative IDs are rejected.
        /// </summary>
        private static void ValidateTagIsValid(int tagId)
        {
            if (tagId < 0)
            {
                throw new InvalidTagException(InvalidTagErrorMessage);
            }
        }

        private static void ValidateTagIsValid(Tag tag)
        {
            ValidateTagIsValid(tag.ID);
        }

        /// <summary>
        /// Writes a tag-level audit entry through AddAudit instead of queuing it.
        /// </summary>
        private void AuditTagChange(AuditAction tagAction, int tagId, string newValue)
        {
            Audit.AddAudit(tagAction, TagTypeName, tagId, string.Empty, newValue);
        }

        /// <summary>
        /// Queues one entry per tag and then calls SaveAll. SaveAll runs even when the list is
        /// empty.
        /// </summary>
        private void AuditTagChanges(AuditAction tagAction, IEnumerable<Tag> tags)
        {
            foreach (var t in tags)
            {
                Audit.QueueAudit(tagAction, TagTypeName, t.ID, string.Empty, t.Name);
            }
            Audit.SaveAll();
        }

        /// <summary>
        /// Each group link is audited under its GroupID and GroupName, with the tag's ID and name
        /// as the values.
        /// </summary>
        private void AuditTagModification(Tag tag, IEnumerable<InventoryGroupTag> igtsAffected, string type, AuditAction auditActions)
        {
            foreach (var igt in igtsAffected)
            {
                Audit.QueueAudit(auditActions, type, igt.GroupID, igt.GroupName, tag.ID.ToString(), tag.Name);
            }
            Audit.SaveAll();
        }

        /// <summary>
        /// Holds one row of the review check in DeleteTags. Source is always the literal 'Review'
        /// produced by that query.
        /// </summary>
        private class TagChecker
        {
            public string Name;
            public string Source;
        }

        /// <summary>
        /// Feeds InventoryItemTag objects to the bulk copy. Ordinals 0, 1 and 2 map to TagID,
        /// InventoryItemID and IsTagged, and GetPropertyIndex and GetPropertyValue must keep the
        /// same order.
        /// </summary>
        private sealed class InventoryItemTagCustomDataReader : CustomDataReader<InventoryItemTag>
        {
            public InventoryItemTagCustomDataReader(IList<InventoryItemTag> auditEntries) : base(auditEntries) { }

            protected override int PropertyCount => 3;

            protected override int GetPropertyIndex(string name)
            {
                switch (name)
                {
                    case nameof(InventoryItemTag.TagID):
                        return 0;
                    case nameof(InventoryItemTag.InventoryItemID):
                        return 1;
                    case nameof(InventoryItemTag.IsTagged):
                        return 2;
                    default:
                        throw new Exception($"Property name for Audit bulk copy is not known: {name}");
                }
            }

            protected override object GetPropertyValue(InventoryItemTag sourceObject, int propertyIndex)
            {
                switch (propertyIndex)
                {
                    case 0:
                        return sourceObject.TagID;
                    case 1:
                        return sourceObject.InventoryItemID;
                    case 2:
                        return sourceObject.IsTagged;
                    default:
                        throw new Exception($"PropertyIndex for InventoryItemTags bulk copy is not known: {propertyIndex}");
                }

            }
        }
        /// <summary>
        /// Removes duplicate IDs first, queries 2000 at a time for IDs that have any link of the
        /// group type, and removes duplicates again across batches. For 4500 distinct IDs that
        /// means three queries of 2000, 2000 and 500.
        /// </summary>
        private ICollection<int> GetTaggedItemIds(string groupType, IEnumerable<int> groupIds)
        {
            var groupIdList = groupIds.Distinct().ToList();
            var taggedSearches = new List<int>();
            var start = 0;
            int batchSize = groupIdList.Count > 2000 ? 2000 : groupIdList.Count;
            while (start < groupIdList.Count)
            {
                var searchIdBatch = groupIdList.GetRange(start, batchSize);
                var concatIds = string.Join(",", searchIdBatch.Select(x => x.ToString()));

                var sql = $@"
SELECT igt.GroupID
FROM InventoryGroupTags igt
WHERE igt.GroupType = @groupType
AND igt.GroupID IN ({concatIds})
GROUP BY igt.GroupID
";

                var localSearchIds = Qex.ReturnsCollection<int>()
                    .WithText(sql)
                    .AddStringParameter("@groupType", groupType)

                    .Execute();
                taggedSearches.AddRange(localSearchIds);

                start += batchSize;
                batchSize = (start + 2000 > groupIdList.Count) ? groupIdList.Count - start : 2000;
            }
            return taggedSearches.Distinct().ToList();
        }

        /// <summary>
        /// Counts group links of one type and ID. The two Is…Tagged methods only test whether the
        /// count is above zero.
        /// </summary>
        private int NumTags(string groupType, int groupId)
        {
            return Qex.ReturnsScalar<int>()
                .WithText(
@"
SELECT COUNT(*)
FROM InventoryGroupTags igt
WHERE igt.GroupType = @groupType
  AND igt.GroupID = @groupId
")
                .AddStringParameter("@groupType", groupType)
                .AddIntParameter("@groupId", groupId)
                .Execute();
        }

    }
}
