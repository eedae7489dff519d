/*
 * Creates the batches for a standard review from the document ids that selection chose. It hands
 * everything to a batch creator made once at construction by the given factory, forwarding the
 * review's creator, its batch configuration and sort direction, and the update flag.
 */
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects.Creation.Standard
{
    internal class StandardReviewCreationProcessor : IStandardReviewCreationProcessor
    {
        private readonly IBatchCreator _batchCreator;

        public StandardReviewCreationProcessor(IEdaCaseRepositoryFactory edaCaseRepositoryFactory,
            IBatchCreatorFactory batchCreatorFactory)
        {
            _batchCreator = batchCreatorFactory.CreateFactory(edaCaseRepositoryFactory);
        }

        public void Process(int reviewId, Review review, ReviewDocumentSelectionResults reviewDocumentSelectionResults,
            bool update)
        {
            // The review id is passed in two argument positions, and the update flag is forwarded
            // unchanged to the batch creator.
            _batchCreator.CreateBatches(reviewId, review.Creator, review.BatchConfiguration,
                reviewDocumentSelectionResults.IncludedInventoryItemIds, reviewId, review.BatchConfiguration.SortDirection, update);
        }
    }
}
