/*
 * Declares the tag lifecycle: create one tag or many by name, rename, and delete by id or object.
 * Tags can be looked up by id, by name, by export, or all at once.
 */
using System.Collections.Generic;
using IXVARO.Eda.Tagging;
using IXVARO.EdaData.Tagging;

namespace IXVARO.Eda.Models.Tagging
{
    public interface ITagModifier
    {
        Tag CreateTag(string tagName);
        /// <summary>
        /// Bulk creation returns an AddBulkTagInfo rather than the created tags.
        /// </summary>
        AddBulkTagInfo CreateTags(IEnumerable<string> tagNames);
        void DeleteTag(int tagId);
        void DeleteTag(Tag tag);
        void DeleteTags(IEnumerable<int> tagIds);
        void DeleteTags(IEnumerable<Tag> tags);
        IList<Tag> GetAllTags();
        Tag GetTag(int tagId);
        Tag GetTag(string tagName);
        IList<Tag> GetTagsForExport(int exportId);
        Tag RenameTag(int tagId, string newTagName);
    }
}
