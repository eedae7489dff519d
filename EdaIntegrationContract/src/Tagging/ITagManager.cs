/*
 * Declares tag lookup, creation, batch deletion, and applying one tag to the items of an import
 * set.
 */
using System.Collections.Generic;

namespace EdaIntegrationContract.Tagging
{
    public interface ITagManager
    {
        IEnumerable<ITag> All();
        ITag ById(int id);
        ITag ByName(string tagName);
        ITag Create(string tagName);
        void Delete(IEnumerable<int> idsToDelete);
        /// <summary>
        /// Takes the import set id and the tag id, both ints, and returns an int.
        /// </summary>
        int AddTagToImportSetItems(int importSetId, int tagId);
    }
}
