namespace IXVARO.EdaRepository.CaseRepos.Metadata;

using System.Collections.Generic;

using IXVARO.EdaData.Inventory;

/// <summary>
/// Language Repository interface
/// </summary>
public interface IInventoryItemLanguageRepository
{
    /// <summary>
    /// Saves the basic language values associated with the content items.
    /// </summary>
    /// <param name="languagesToAdd"></param>
    void AddLanguages(IDictionary<int, List<int>> languagesToAdd);

    /// <summary>
    /// Gets the language ids for which there's an actual language.
    /// </summary>
    /// <returns></returns>
    ICollection<int> GetFilterableLanguageIds();

    /// <summary>
    /// Gets the languages for the given inventory ids.
    /// </summary>
    /// <returns>Collection of InventoryItemLanguage</returns>
    ICollection<InventoryItemLanguage> GetLanguagesForDocuments(IEnumerable<int> inventoryIds);

    /// <summary>
    /// Gets the number of languages with non-zero counts
    /// </summary>
    ICollection<LanguageStatistic> GetLanguageStatistics();
}
