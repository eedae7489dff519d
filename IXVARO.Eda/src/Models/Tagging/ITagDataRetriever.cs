/*
 * Declares tag queries: ids of tagged, untagged, family and top-level inventory items, tag sets
 * per export or per document batch, counts, and a group-tag checksum. UpdateTagCounts is the only
 * member that returns nothing.
 */
using System;
using System.Collections.Generic;
using IXVARO.EdaData.Tagging;

namespace IXVARO.Eda.Models.Tagging
{
    public interface ITagDataRetriever
    {
        /// <summary>
        /// Marked Obsolete, so the compiler warns at every call, as it also does for GetTagInfo.
        /// </summary>
        [Obsolete("Do not use for now - still a work in progress.")]
        IList<TagInfo> GetAllTagsInfo();
        ICollection<Tag> GetDistinctTagsForExportOrderByName(int exportId);
        int GetGroupTagsChecksum();
        ICollection<InventoryItemTag> GetInventoryItemTagsForExport(int exportId);
        IList<int> GetTaggedFamilyInventoryItemIds(int tagId);
        int GetTaggedFamilyInventoryItemIdsCount(IEnumerable<int> tagIds);
        IList<int> GetTaggedInventoryItemIds(int tagId);
        IList<int> GetTaggedInventoryItemIds(Tag tag);
        IList<int> GetTaggedInventoryItemIds(ICollection<int> tagId);
        /// <summary>
        /// Counts by source ids, whereas the family count above takes tag ids.
        /// </summary>
        int GetTaggedInventoryItemIdsCount(IEnumerable<int> sourceIds);
        IList<int> GetTaggedTopLevelInventoryItemIds(int tagId);
        [Obsolete("Do not use for now - still a work in progress.")]
        TagInfo GetTagInfo(int tagId);
        ICollection<Tag> GetTags(IEnumerable<int> tagIds);
        IEnumerable<InventoryItemTag> GetTagsForDocuments(IEnumerable<int> inventoryIdsInBatch);
        IList<int> GetUntaggedInventoryItemIds();
        void UpdateTagCounts();
    }
}
