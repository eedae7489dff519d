/*
 * Chooses the documents for a standard review in two steps. It first collects every candidate
 * inventory id from the review's document sources, optionally including families, and then lets
 * the review item chooser pick from them using the review's sample type and sample settings. The
 * result wraps the chosen ids for the batch creation step.
 */
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Models.Review;
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects.Creation.Standard
{
    internal class StandardReviewDocumentSelector : IStandardReviewDocumentSelector
    {
        private readonly IDocumentSourceInventoryIdSelector _documentSourceInventoryIdSelector;
        private readonly IReviewItemChooser _reviewItemChooser;

        public StandardReviewDocumentSelector(IEdaCase edaCase, IEdaCaseRepositoryFactory edaCaseRepositoryFactory,
            IDocumentSourceInventoryIdSelectorFactory documentSourceInventoryIdSelectorFactory,
            IReviewItemChooser reviewItemChooser)
        {
            _reviewItemChooser = reviewItemChooser;
            // The inventory id selector is bound to the case given here, so every later call reads
            // that case's documents.
            _documentSourceInventoryIdSelector = documentSourceInventoryIdSelectorFactory.CreateChooser(edaCase);
        }

        public ReviewDocumentSelectionResults ChooseDocumentsForReview(Review review)
        {
            // ToList gathers the candidate ids once, so the chooser receives a fixed collection
            // rather than a lazy query.
            ICollection<int> allDocumentIds =
                _documentSourceInventoryIdSelector.GetDocumentsToChooseFrom(review.DocumentSourceType,
                    review.DocumentSourceIds, review.DocumentSourceIncludeFamily).ToList();

            // The third argument is always 0m here; confidence interval, confidence level and
            // fixed count come from the review's sample settings.
            ICollection<int> inventoryIdsThatWillBeIncluded = _reviewItemChooser.ChooseDocuments(
                allDocumentIds, review.SampleType, 0m, review.SampleConfig.ConfidenceInterval,
                review.SampleConfig.ConfidenceLevel, review.SampleConfig.FixedDocumentCount);
            return new ReviewDocumentSelectionResults() { IncludedInventoryItemIds = inventoryIdsThatWillBeIncluded };
        }
    }
}
