/*
 * Reads language data stored for inventory items and hands out adders that buffer new language
 * assignments. An adder collects language ids per inventory item and remembers each language id
 * the first time it sees it, so that id can be added to the case's language filter. It writes both
 * when about a thousand ids are queued or when Complete is called.
 */
namespace IXVARO.Eda.Models.CaseModels.Metadata;

using IXVARO.EdaData.Inventory;
using IXVARO.EdaRepository.CaseRepos.Metadata;

internal sealed class InventoryItemLanguageModel : IInventoryItemLanguageModel
{
    private readonly IEdaCase EdaCase;
    private readonly IInventoryItemLanguageRepository LanguageRepo;

    internal InventoryItemLanguageModel(
        IInventoryItemLanguageRepository languageRepo,
        IEdaCase edaCase)
    {
        this.LanguageRepo = languageRepo;
        this.EdaCase = edaCase;
    }

    public ICollection<int> GetFilterableLanguageIds()
    {
        return this.LanguageRepo.GetFilterableLanguageIds();
    }

    public IInventoryItemLanguageAdder GetLanguageAdder()
    {
        // Each call builds a new adder with empty buffers, so languages already seen by another
        // adder are offered to the filter again.
        return new InventoryItemLanguageAdder(this.LanguageRepo, this.EdaCase);
    }

    public ICollection<InventoryItemLanguage> GetLanguagesForDocuments(IEnumerable<int> inventoryIds)
    {
        return this.LanguageRepo.GetLanguagesForDocuments(inventoryIds);
    }

    public ICollection<LanguageStatistic> GetLanguageStatistics()
    {
        return this.LanguageRepo.GetLanguageStatistics();
    }

    private class InventoryItemLanguageAdder : IInventoryItemLanguageAdder
    {
        private readonly IEdaCase EdaCase;
        private readonly IInventoryItemLanguageRepository LanguageRepository;
        private readonly Dictionary<int, List<int>> LanguagesToAdd = [];
        /// <summary>
        /// LanguagesFiltered holds every language id this adder has seen and is never cleared,
        /// while LanguagesToFilter holds only ids not yet sent to the filter.
        /// </summary>
        private readonly HashSet<int> LanguagesFiltered = [];
        private readonly HashSet<int> LanguagesToFilter = [];
        /// <summary>
        /// Counts queued language ids, not inventory items, and is reset to zero by each flush.
        /// </summary>
        private int batchCount;

        internal InventoryItemLanguageAdder(
            IInventoryItemLanguageRepository languageRepository,
            IEdaCase edaCase)
        {
            this.LanguageRepository = languageRepository;
            this.EdaCase = edaCase;
        }

        public void Complete()
        {
            this.AddLanguageIdsToRepository();
        }

        public void QueueLanguagesToAdd(int inventoryId, IList<int> languageIds)
        {
            foreach (int id in languageIds)
            {
                if (this.LanguagesFiltered.Add(id))
                {
                    //if the language ID has not been seen before, add to languages to filter
                    this.LanguagesToFilter.Add(id);
                }
            }

            // Flushing first keeps a batch at or below 1000 ids, unless one item brings more than
            // that on its own. For example, with 990 queued, an item with 20 ids flushes the 990
            // and then queues its 20.
            if (this.batchCount + languageIds.Count > 1000)
            {
                this.AddLanguageIdsToRepository();
            }

            this.AddLanguageIdsToCache(inventoryId, languageIds);

            if (this.batchCount >= 1000)
            {
                this.AddLanguageIdsToRepository();
            }
        }

        private void AddLanguageIdsToCache(int inventoryId, ICollection<int> languageIds)
        {
            if (this.LanguagesToAdd.ContainsKey(inventoryId))
            {
                // An inventory id queued twice in one batch gets the new ids appended to its list,
                // and any repeats are kept.
                this.LanguagesToAdd[inventoryId].AddRange(languageIds);
            }
            else
            {
                this.LanguagesToAdd.Add(inventoryId, new List<int>(languageIds));
            }

            this.batchCount += languageIds.Count;
        }

        private void AddLanguageIdsToRepository()
        {
            if (this.LanguagesToFilter.Count > 0)
            {
                // When the case has no language filter, the null-conditional skips registration,
                // yet the pending ids are still cleared and not offered again.
                this.EdaCase.FiltersModel.Filters.LanguageFilter?.AddFilterDefinitions([.. this.LanguagesToFilter]);
                this.LanguagesToFilter.Clear();
            }

            if (this.LanguagesToAdd.Count > 0)
            {
                this.LanguageRepository.AddLanguages(this.LanguagesToAdd);
                this.LanguagesToAdd.Clear();
            }

            this.batchCount = 0;
        }
    }
}
