using System.Collections.Generic;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Models.Review
{
    /// <summary>
    /// Selector for choosing inventory items from a source.
    /// </summary>
    public interface IDocumentSourceInventoryIdSelector
    {
        /// <summary>
        /// Gets documents count from document source
        /// </summary>
        /// <param name="source"></param>
        /// <param name="documentSourceIds"></param>
        /// <param name="documentSourceIncludeFamily"></param>
        /// <returns></returns>
        int GetDocumentSourceCount(
            DocumentSourceTypes source,
            IEnumerable<int> documentSourceIds,
            DocumentSourceIncludeFamilyTypes documentSourceIncludeFamily);
        
        /// <summary>
        /// Returns all the document ids chosen from a list of documents or search.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="documentSourceIds"></param>
        /// <param name="documentSourceIncludeFamily"></param>
        /// <returns>List of inventory ids chosen from a search or the full inventory.</returns>
        ICollection<int> GetDocumentsToChooseFrom(
            DocumentSourceTypes source,
            IEnumerable<int> documentSourceIds,
            DocumentSourceIncludeFamilyTypes documentSourceIncludeFamily);
    }
}
