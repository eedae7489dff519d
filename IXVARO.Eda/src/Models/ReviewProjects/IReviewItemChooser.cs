using System.Collections.Generic;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Chooses the items of a review according to a sampling type.
    /// </summary>
    internal interface IReviewItemChooser
    {
        /// <summary>
        /// Chooses the documents.
        /// </summary>
        /// <param name="reviewInventoryItemIds">The inventory item ids to choose from.</param>
        /// <param name="samplingType">Type of the sampling.</param>
        /// <param name="percentDocuments">The percent of documents.</param>
        /// <param name="confidenceInterval">The confidence interval.</param>
        /// <param name="confidenceLevel">The confidence level.</param>
        /// <param name="fixedDocumentCount">The fixed document count.</param>
        /// <returns>The chosen inventory item ids.</returns>
        ICollection<int> ChooseDocuments(ICollection<int> reviewInventoryItemIds, SamplingTypes samplingType,
            decimal? percentDocuments, ConfidenceIntervals? confidenceInterval, ConfidenceLevels? confidenceLevel,
            int? fixedDocumentCount);
    }
}
