/*
 * Gives the near-duplicate feature access to its list of excluded content phrases. Each call is
 * forwarded to the excluded-content repository unchanged, with no validation, caching or extra
 * state in between.
 */
using System.Collections.Generic;

using IXVARO.EdaData.NearDup;
using IXVARO.EdaRepository.CaseRepos.Operations;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    sealed class NearDuplicateModel : INearDuplicateModel
    {
        #region Members

        /// <summary>
        /// The only dependency. Every method reads or writes through it, so the repository alone
        /// decides the behaviour for unknown ids or an empty id list.
        /// </summary>
        readonly IExcludedContentRepository ExcludedContentRepo;

        #endregion Members

        #region Construction

        internal NearDuplicateModel(IExcludedContentRepository excludedContentRepository)
        {
            ExcludedContentRepo = excludedContentRepository;
        }

        #endregion Construction

        #region Methods

        public void AddExcludedContent(ExcludedContentItem item)
        {
            ExcludedContentRepo.AddExcludedContent(item);
        }

        public void DeleteAllExcludedContentItems()
        {
            ExcludedContentRepo.DeleteAllExcludedContentItems();
        }

        public void DeleteExcludedContentItem(int excludedContentId)
        {
            ExcludedContentRepo.DeleteExcludedContentItem(excludedContentId);
        }

        /// <summary>
        /// Passes the id sequence straight through; whether it is enumerated once or many times is
        /// up to the repository.
        /// </summary>
        public void DeleteExcludedContentItems(IEnumerable<int> itemsToDelete)
        {
            ExcludedContentRepo.DeleteExcludedContentItems(itemsToDelete);
        }

        public ICollection<ExcludedContentItem> GetAllExcludedContentItems()
        {
            return ExcludedContentRepo.GetAllExcludedContentItems();
        }

        /// <summary>
        /// Returns only the phrase strings, without item ids, for callers that need the text alone.
        /// </summary>
        public ICollection<string> GetAllExcludedContentPhrases()
        {
            return ExcludedContentRepo.GetAllExcludedContentPhrases();
        }

        public ExcludedContentItem GetExcludedContentItem(int itemId)
        {
            return ExcludedContentRepo.GetExcludedContentItem(itemId);
        }

        public void UpdateExcludedContent(int itemId, string newPhrase)
        {
            ExcludedContentRepo.UpdateExcludedContent(itemId, newPhrase);
        }

        #endregion Methods
    }
}
