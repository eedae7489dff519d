/*
 * Reads and writes rows of the ContentItems table, which hold the extracted text, size, storage
 * flag, source and headers of an inventory item, plus its near-duplicate and email-threading
 * status bytes. Each method builds one parameterized SQL command through the injected
 * QueryExecutor's fluent chain and executes it. Row results are mapped by ParseContentItem, so
 * every SELECT list that feeds it must supply its eight column names. Batch readers page by
 * InventoryId: a caller passes the last ID it received as the next starting ID. AnalyticsStatus
 * values are sent to and read from the database as bytes.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Contents;

namespace IXVARO.EdaRepository.CaseRepos.Metadata;

/// <summary>
/// Stateless apart from the executor, so each call is one independent database command.
/// </summary>
internal sealed class ContentItemRepository(QueryExecutor qex) : IContentItemRepository
{
    /// <summary>
    /// The single executor every method uses to create its command.
    /// </summary>
    private readonly QueryExecutor Qex = qex;

    private const string AddContentItemSql = "\r\nINSERT INTO [dbo].[ContentItems]\r\n       ([InventoryId], [ContentSize], [FileStorage], [Content], [Source], [NearDupeStatus], [EmailThreadStatus], [Headers])\r\nVALUES (@inventoryId,  @contentSize,  @fileStorage,  @content,  @source,  @nearDupeStatus,  @emailThreadStatus,  @headers)\r\n";
    private const string AddContentItemInvIdParam = "@inventoryId";
    private const string AddContentItemSizeParam = "@contentSize";
    private const string AddContentItemStorageParam = "@fileStorage";
    private const string AddContentItemContentParam = "@content";
    private const string AddContentItemSourceParam = "@source";
    private const string AddContentItemStatusParam = "@nearDupeStatus";
    private const string AddContentItemThreadParam = "@emailThreadStatus";
    private const string AddContentItemHeadParam = "@headers";

    /// <summary>
    /// EXISTS stops at the first matching row and the CASE turns the result into 1 or 0. Under SQL
    /// comparison rules, rows whose NearDupeStatus is NULL do not satisfy the != test and are not
    /// counted.
    /// </summary>
    private const string AnyItemsWithContentUnprocessedForNearDupSql = "\r\nSELECT CASE WHEN EXISTS ( \r\n    SELECT 1 \r\n    FROM [dbo].[ContentItems]\r\n    WHERE [NearDupeStatus] != @status AND [ContentSize] > 0\r\n) THEN 1 ELSE 0 END AS HasItems;\r\n";
    private const string AnyItemsWithContentUnprocessedForNearDupParam = "@status";

    private const string GetAllContentItemSql = "\r\nSELECT [InventoryId], [ContentSize], [FileStorage], [Content], [Source], [NearDupeStatus], [EmailThreadStatus], [Headers]\r\nFROM [dbo].[ContentItems]\r\n";

    private const string GetBatchedUningestedContentItemsWithContentSql = "\r\nSELECT TOP ({0}) [InventoryId], [ContentSize], [FileStorage], [Content], [Source], [NearDupeStatus], [EmailThreadStatus], [Headers]\r\nFROM [dbo].[ContentItems]\r\nWHERE [InventoryId] > @startId AND [ContentSize] > 0 AND [NearDupeStatus] != @status\r\nORDER BY [InventoryId]\r\n";
    private const string GetBatchedUningestedContentItemsWithContentParam1 = "@startId";
    private const string GetBatchedUningestedContentItemsWithContentParam2 = "@status";

    /// <summary>
    /// Same filter and ordering as the batched item query, so for equal arguments the sizes line up
    /// row for row with those items.
    /// </summary>
    private const string GetBatchedUningestedContentSizesWithContentSql = "\r\nSELECT TOP ({0}) [ContentSize]\r\nFROM [dbo].[ContentItems]\r\nWHERE [InventoryId] > @startId AND [ContentSize] > 0 AND [NearDupeStatus] != @status\r\nORDER BY [InventoryId]\r\n";
    private const string GetBatchedUningestedContentSizesWithContentParam1 = "@startId";
    private const string GetBatchedUningestedContentSizesWithContentParam2 = "@status";

    private const string GetContentForEmailThreadingSql = "\r\nSELECT TOP ({0}) ii.[Id] AS [InventoryId], ii.[FamilyPid], ii.[Md5Hash],\r\n    ci.[ContentSize], ci.[FileStorage], ci.[Content], ci.[Source], ci.[NearDupeStatus], ci.[EmailThreadStatus], ci.[Headers],\r\n    e.[Subject], e.[From], e.[To], e.[CC], e.[BCC], e.[Attach], e.[ConversationIndex], e.[Sent]\r\nFROM [dbo].[InventoryItems] ii\r\nLEFT OUTER JOIN [dbo].[ContentItems] ci ON ci.[InventoryId] = ii.[Id]\r\nLEFT OUTER JOIN [dbo].[Emails] e ON e.[InventoryId] = ii.[Id]\r\nWHERE (ii.[Id] > @startId) \r\n    AND (\r\n        ((ci.[InventoryId] IS NULL) AND (ii.[Id] > @previousId)) \r\n\t    OR ((ci.[InventoryId] IS NOT NULL) AND (ci.[EmailThreadStatus] IS NULL)) \r\n\t    OR (ci.[EmailThreadStatus] = 0)\r\n    )\r\nORDER BY ii.[Id]\r\n";
    private const string GetContentForEmailThreadingStartParam = "@startId";
    private const string GetContentForEmailThreadingPrevParam = "@previousId";

    private const string GetContentItemSql = "\r\nSELECT [InventoryId], [ContentSize], [FileStorage], [Content], [Source], [NearDupeStatus], [EmailThreadStatus], [Headers]\r\nFROM [dbo].[ContentItems]\r\nWHERE [InventoryId] = @inventoryId\r\n";
    private const string GetContentItemParam = "@inventoryId";

    private const string GetContentItemsSql = "\r\nSELECT [InventoryId], [ContentSize], [FileStorage], [Content], [Source], [NearDupeStatus], [EmailThreadStatus], [Headers]\r\nFROM [dbo].[ContentItems] ci\r\n    INNER JOIN @inventoryIds ids ON ids.[Value] = ci.[InventoryId]\r\n";
    private const string GetContentItemsParam = "@inventoryIds";

    private const string GetCountOfContentItemsForSourceSql = "\r\nSELECT COUNT(*)\r\nFROM [dbo].[ContentItems] ci\r\n    INNER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = ci.[InventoryId]\r\nWHERE ii.[SourceId] = @sourceId\r\n";
    private const string GetCountOfContentItemsForSourceParam = "@sourceId";

    /// <summary>
    /// COALESCE makes the result 0 instead of NULL when no row has the given status yet.
    /// </summary>
    private const string GetHighestEmailThreadProcessedInventoryIdSql = "\r\nSELECT COALESCE(MAX([InventoryId]), 0)\r\nFROM [dbo].[ContentItems]\r\nWHERE [EmailThreadStatus] = @status\r\n";
    private const string GetHighestEmailThreadProcessedInventoryIdParam = "@status";

    private const string GetInventoryIdsOfItemsWithNonzeroContentSizeSql = "\r\nSELECT [InventoryId]\r\nFROM [dbo].[ContentItems]\r\nWHERE [ContentSize] > 0\r\n";

    /// <summary>
    /// As with the near-duplicate check, rows whose EmailThreadStatus is NULL do not match the !=
    /// comparison and are left out.
    /// </summary>
    private const string GetInventoryIdsOfUnthreadedContentItemsForSourceSql = "\r\nSELECT ci.[InventoryId]\r\nFROM [dbo].[ContentItems] ci\r\n    INNER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = ci.[InventoryId]\r\nWHERE ii.[SourceId] = @sourceId AND ci.[EmailThreadStatus] != @status\r\n";
    private const string GetInventoryIdsOfUnthreadedContentItemsForSourceParam1 = "@sourceId";
    private const string GetInventoryIdsOfUnthreadedContentItemsForSourceParam2 = "@status";

    private const string GetInventoryItemIdsForAllContentItemsSql = "\r\nSELECT [InventoryId]\r\nFROM [dbo].[ContentItems]\r\n";

    /// <summary>
    /// Sets both status columns to 0 for one item, so both analytics passes select it again.
    /// </summary>
    private const string ResetAnalyticsStatusSql = "\r\nUPDATE [dbo].[ContentItems] \r\nSET [NearDupeStatus] = 0, [EmailThreadStatus] = 0\r\nWHERE [InventoryId] = @id\r\n";
    private const string ResetAnalyticsStatusParam = "@id";

    /// <summary>
    /// Changes only the content columns; both status columns keep their stored values.
    /// </summary>
    private const string UpdateContentItemSql = "\r\nUPDATE [dbo].[ContentItems]\r\nSET [ContentSize] = @contentSize, [FileStorage] = @fileStorage, [Content] = @content, [Source] = @source, [Headers] = @headers\r\nWHERE [InventoryId] = @inventoryId\r\n";
    private const string UpdateContentItemInvIdParam = "@inventoryId";
    private const string UpdateContentItemSizeParam = "@contentSize";
    private const string UpdateContentItemStorageParam = "@fileStorage";
    private const string UpdateContentItemContentParam = "@content";
    private const string UpdateContentItemSourceParam = "@source";
    private const string UpdateContentContentHeadParam = "@headers";

    /// <summary>
    /// Base statement with no WHERE or join; on its own it updates every row of the table.
    /// </summary>
    private const string UpdateNearDupeStatusSql = "\r\nUPDATE [dbo].[ContentItems] \r\nSET [NearDupeStatus] = @status ";
    /// <summary>
    /// Appended only when IDs are supplied, limiting the update to rows joined to the ID list.
    /// </summary>
    private const string UpdateNearDupeItemFilterSql = "\r\nFROM [dbo].[ContentItems] ci\r\n    JOIN @inventoryIds ids ON ci.[InventoryId] = ids.[Value]\r\n";
    private const string UpdateNearDupeStatusParam = "@status";
    private const string UpdateNearDupeInvIdsParam = "@inventoryIds";

    /// <summary>
    /// The ID join is part of the statement itself, so this update always targets only the listed
    /// items.
    /// </summary>
    private const string UpdateThreadingStatusSql = "\r\nUPDATE [dbo].[ContentItems] \r\nSET [EmailThreadStatus] = @status\r\nFROM [dbo].[ContentItems] ci\r\n    JOIN @inventoryIds ids ON ci.[inventoryId] = ids.[Value]\r\n";
    private const string UpdateThreadingStatusParam = "@status";
    private const string UpdateThreadingStatusInvIdsParam = "@inventoryIds";

    /// <summary>
    /// Inserts one row; the two status fields are cast to nullable bytes so an unset status is
    /// stored as NULL.
    /// </summary>
    public void AddContentItem(ContentItem contentItem)
    {
        Qex.ReturnsNothing()
            .WithText(AddContentItemSql)
            .AddIntParameter(AddContentItemInvIdParam, contentItem.InventoryId)
            .AddLongParameter(AddContentItemSizeParam, contentItem.ContentSize)
            .AddBoolParameter(AddContentItemStorageParam, contentItem.FileStorage)
            .AddStringParameter(AddContentItemContentParam, contentItem.Content)
            .AddIntParameter(AddContentItemSourceParam, (int)contentItem.Source)
            .AddByteNullableParameter(AddContentItemStatusParam, (byte?)contentItem.NearDupeStatus)
            .AddByteNullableParameter(AddContentItemThreadParam, (byte?)contentItem.EmailThreadStatus)
            .AddStringNullableParameter(AddContentItemHeadParam, contentItem.Headers)
            .Execute();
    }

    public bool AnyItemsWithContentUnprocessedForNearDup()
    {
        // The query yields 1 or 0, so comparing with 0 gives the boolean.
        return Qex.ReturnsScalar<int>().WithText(AnyItemsWithContentUnprocessedForNearDupSql).AddByteParameter(AnyItemsWithContentUnprocessedForNearDupParam, (byte)AnalyticsStatus.Processed)
              .Execute() > 0;
    }

    public ICollection<ContentItem> GetAllContentItems()
    {
        return Qex.ReturnsCollection(ParseContentItem).WithText(GetAllContentItemSql).Execute();
    }

    public ICollection<ContentItem> GetBatchedUningestedContentItemsWithContent(int startingId, int numberOfItemsToRetrieve)
    {
        // The count is inserted into the SQL text rather than bound as a parameter, because TOP
        // here takes the value from the text.
        var sql = string.Format(GetBatchedUningestedContentItemsWithContentSql, numberOfItemsToRetrieve.ToString());

        return Qex.ReturnsCollection(ParseContentItem).WithText(sql).AddIntParameter(GetBatchedUningestedContentItemsWithContentParam1, startingId)
            .AddByteParameter(GetBatchedUningestedContentItemsWithContentParam2, (byte)AnalyticsStatus.Processed).Execute();
    }

    /// <summary>
    /// Returns only the sizes, for callers that need the byte total of a batch without loading the
    /// content.
    /// </summary>
    public ICollection<long> GetBatchedUningestedContentSizesWithContent(int startingId, int numberOfItemsToRetrieve)
    {
        var sql = string.Format(GetBatchedUningestedContentSizesWithContentSql, numberOfItemsToRetrieve.ToString());

        return Qex.ReturnsCollection<long>().WithText(sql).AddIntParameter(GetBatchedUningestedContentSizesWithContentParam1, startingId)
            .AddByteParameter(GetBatchedUningestedContentSizesWithContentParam2, (byte)AnalyticsStatus.Processed).Execute();
    }

    public ICollection<EmailThreadingProcessingData> GetContentForEmailThreading(int startId, int previousId, int batchSize)
    {
        // batchSize fills TOP and is also given to the executor as the expected row count.
        var sql = string.Format(GetContentForEmailThreadingSql, batchSize);

        return Qex.ReturnsCollection(ParseEmailThreadingProcessingData)
            .WithText(sql)
            .AddIntParameter(GetContentForEmailThreadingStartParam, startId)
            .AddIntParameter(GetContentForEmailThreadingPrevParam, previousId)
            .WithEstimatedNumberReturnedRows(batchSize)
            .Execute();

        // Builds one result row; the email part and the content part are each optional because of
        // the outer joins.
        static EmailThreadingProcessingData ParseEmailThreadingProcessingData(DbDataReader r)
        {
            // A null ContentSize is taken to mean the content join found no row, and a null
            // Subject that no email data is present; the matching property is then left null.
            var contentInfoProvided = r.GetInt64Nullable("ContentSize") is not null;
            var emailInfoProvided = r.GetStringNullable("Subject") is not null;

            return new EmailThreadingProcessingData()
            {
                InventoryId = r.GetInt32("InventoryId"),
                FamilyPid = r.GetInt32("FamilyPid"),
                Md5Hash = r.GetString("Md5Hash"),
                Email = emailInfoProvided ? EmailRepository.ParseBasicEmailInfo(r) : null,
                Content = contentInfoProvided ? ParseContentItem(r) : null
            };
        }
    }

    /// <summary>
    /// Looks up one item by ID; the return type is nullable for the case where the item has no
    /// content row.
    /// </summary>
    public ContentItem? GetContentItem(int inventoryItemId)
    {
        return Qex.ReturnsScalar(ParseContentItem).WithText(GetContentItemSql).AddIntParameter(GetContentItemParam, inventoryItemId)
            .Execute();
    }

    public ICollection<ContentItem> GetContentItems(IEnumerable<int> inventoryItemIds)
    {
        // A null or empty ID list returns an empty collection without touching the database.
        if (inventoryItemIds.IsNullOrEmpty()) return [];

        return Qex.ReturnsCollection(ParseContentItem).WithText(GetContentItemsSql)
            .AddIntListParameter(GetContentItemsParam, inventoryItemIds)
            .Execute();
    }

    /// <summary>
    /// Counts content rows by joining to InventoryItems, where the source ID is stored.
    /// </summary>
    public int GetCountOfContentItemsForSource(int sourceId)
    {
        return Qex.ReturnsScalar<int>().WithText(GetCountOfContentItemsForSourceSql).AddIntParameter(GetCountOfContentItemsForSourceParam, sourceId).Execute();
    }

    /// <summary>
    /// Gives the largest InventoryId already marked processed for threading, or 0 when there is
    /// none.
    /// </summary>
    public int GetHighestEmailThreadProcessedInventoryId()
    {
        return Qex.ReturnsScalar<int>().WithText(GetHighestEmailThreadProcessedInventoryIdSql)
            .AddByteParameter(GetHighestEmailThreadProcessedInventoryIdParam, (byte)AnalyticsStatus.Processed)
            .Execute();
    }

    public ICollection<int> GetInventoryIdsOfItemsWithNonzeroContentSize()
    {
        return Qex.ReturnsCollection<int>().WithText(GetInventoryIdsOfItemsWithNonzeroContentSizeSql).Execute();
    }

    /// <summary>
    /// Returns IDs of one source's content rows whose thread status is set and is not Processed.
    /// </summary>
    public ICollection<int> GetInventoryIdsOfUnthreadedContentItemsForSource(int sourceId)
    {
        return Qex.ReturnsCollection<int>().WithText(GetInventoryIdsOfUnthreadedContentItemsForSourceSql).AddIntParameter(GetInventoryIdsOfUnthreadedContentItemsForSourceParam1, sourceId)
            .AddByteParameter(GetInventoryIdsOfUnthreadedContentItemsForSourceParam2, (byte)AnalyticsStatus.Processed).Execute();
    }

    public ICollection<int> GetInventoryItemIdsForAllContentItems()
    {
        return Qex.ReturnsCollection<int>().WithText(GetInventoryItemIdsForAllContentItemsSql).Execute();
    }

    /// <summary>
    /// Used to make one item eligible again for both near-duplicate and threading passes.
    /// </summary>
    public void ResetAnalyticsStatus(int inventoryId)
    {
        Qex.ReturnsNothing().WithText(ResetAnalyticsStatusSql).AddIntParameter(ResetAnalyticsStatusParam, inventoryId).Execute();
    }

    public void UpdateContentItem(ContentItem contentItem)
    {
        // Matches on InventoryId; if no row exists, nothing is changed and no row is inserted.
        Qex.ReturnsNothing().WithText(UpdateContentItemSql)
            .AddIntParameter(UpdateContentItemInvIdParam, contentItem.InventoryId)
            .AddLongParameter(UpdateContentItemSizeParam, contentItem.ContentSize)
            .AddBoolParameter(UpdateContentItemStorageParam, contentItem.FileStorage)
            .AddStringParameter(UpdateContentItemContentParam, contentItem.Content)
            .AddIntParameter(UpdateContentItemSourceParam, (int)contentItem.Source)
            .AddStringNullableParameter(UpdateContentContentHeadParam, contentItem.Headers)
            .Execute();
    }

    /// <summary>
    /// A null ID list means every row, an empty list means no change, and any other list limits the
    /// update to those IDs.
    /// </summary>
    public void UpdateNearDupeStatus(IEnumerable<int>? inventoryIds, AnalyticsStatus status)
    {
        var sql = UpdateNearDupeStatusSql;

        var nex = Qex.ReturnsNothing().AddByteParameter(UpdateNearDupeStatusParam, (byte)status);

        // The status parameter is bound before this branch, and the text is set only after it,
        // once the SQL string is final.
        if (inventoryIds is not null)
        {
            // Returning here keeps an empty list from falling through to the unfiltered update of
            // all rows.
            if (!inventoryIds.Any()) return;

            // The filter text and the list parameter are added together so the SQL and its
            // parameters stay in step.
            sql += UpdateNearDupeItemFilterSql;
            nex.AddIntListParameter(UpdateNearDupeInvIdsParam, inventoryIds);
        }

        nex.WithText(sql).Execute();
    }

    /// <summary>
    /// Unlike the near-duplicate update, a null list here also does nothing rather than updating
    /// all rows.
    /// </summary>
    public void UpdateThreadingStatus(IEnumerable<int> inventoryIds, AnalyticsStatus status)
    {
        if (inventoryIds.IsNullOrEmpty()) return;

        Qex.ReturnsNothing().WithText(UpdateThreadingStatusSql)
            .AddByteParameter(UpdateThreadingStatusParam, (byte)status)
            .AddIntListParameter(UpdateThreadingStatusInvIdsParam, inventoryIds)
            .Execute();
    }

    /// <summary>
    /// Shared mapper for full content rows, also used inside the threading parser; Headers and both
    /// statuses are read as nullable, while the other columns are expected to be present and
    /// non-null.
    /// </summary>
    private static ContentItem ParseContentItem(DbDataReader r)
    {
        return new ContentItem()
        {
            InventoryId = r.GetInt32("InventoryId"),
            Content = r.GetString("Content"),
            Source = (ContentItem.ContentItemSources)r.GetInt32("Source"),
            ContentSize = r.GetInt64("ContentSize"),
            FileStorage = r.GetBoolean("FileStorage"),
            Headers = r.GetStringNullable("Headers"),
            EmailThreadStatus = (AnalyticsStatus?)r.GetByteNullable("EmailThreadStatus"),
            NearDupeStatus = (AnalyticsStatus?)r.GetByteNullable("NearDupeStatus")
        };
    }
}
