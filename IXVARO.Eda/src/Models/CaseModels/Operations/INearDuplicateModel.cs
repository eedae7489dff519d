/*
 * Declares the contract for near-duplicate excluded content items: adding them, reading them,
 * updating one by id with a new phrase, and deleting one, several or all of them.
 */
using System.Collections.Generic;
using IXVARO.EdaData.NearDup;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface INearDuplicateModel
    {
        void AddExcludedContent(ExcludedContentItem item);
        void DeleteAllExcludedContentItems();
        void DeleteExcludedContentItem(int excludedContentId);
        void DeleteExcludedContentItems(IEnumerable<int> itemsToDelete);
        ICollection<ExcludedContentItem> GetAllExcludedContentItems();
        ICollection<string> GetAllExcludedContentPhrases();
        ExcludedContentItem GetExcludedContentItem(int itemId);
        void UpdateExcludedContent(int itemId, string newPhrase);
    }
}
