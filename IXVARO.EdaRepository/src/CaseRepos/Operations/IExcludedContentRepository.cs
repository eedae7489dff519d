/*
 * Declares add, read, update and delete operations for excluded-content items keyed by an int id;
 * UpdateExcludedContent replaces an item's phrase, and GetAllExcludedContentPhrases returns the
 * phrases as strings.
 */
using System.Collections.Generic;
using IXVARO.EdaData.NearDup;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    public interface IExcludedContentRepository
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
