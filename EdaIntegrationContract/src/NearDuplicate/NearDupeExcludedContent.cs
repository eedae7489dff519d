/*
 * Declares the store of phrases excluded from near-duplicate comparison and the shape of one
 * stored phrase. New items come from Create given only the phrase, while edits go back through
 * Update with the whole item.
 */
using System;
using System.Collections.Generic;

namespace EdaIntegrationContract.NearDuplicate
{
    public interface IExcludedContentManager
    {
        IEnumerable<IExcludedContentItem> All();
        IExcludedContentItem ById(int id);
        IExcludedContentItem Create(string phrase);
        void Delete(IEnumerable<int> idsToDelete);
        void Update(IExcludedContentItem excludedContentItem);
    }

    public interface IExcludedContentItem
    {
        /// <summary>
        /// Nullable, so an item may carry no modification date; Id has no setter, so it comes from
        /// the manager rather than the caller.
        /// </summary>
        DateTime? DateModified { get; }
        int Id { get; }
        string Phrase { get; set; }
    }
}
