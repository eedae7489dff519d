using IXVARO.EdaData.Inventory;
using System.Collections.Generic;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    /// <summary>
    /// Languages detected in each item and totals per language.
    /// </summary>
    public interface IInventoryItemLanguageModel
    {
        ICollection<InventoryItemLanguage> GetLanguagesForDocuments(IEnumerable<int> inventoryIds);

        ICollection<LanguageStatistic> GetLanguageStatistics();

        /// <summary>
        /// Gets distinct list of filterable language ids in database
        /// </summary>
        ICollection<int> GetFilterableLanguageIds();

        /// <summary>
        /// Gives a batch adder; its Complete must be called at the end.
        /// </summary>
        IInventoryItemLanguageAdder GetLanguageAdder();
    }
}
