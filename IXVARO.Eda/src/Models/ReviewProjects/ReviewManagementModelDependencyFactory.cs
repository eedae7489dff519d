/*
 * One class serves as the deleter, retriever and updater factory, and builds each service with its
 * concrete helpers already wired in.
 */
using IXVARO.Eda.Models.Review;
using IXVARO.Eda.Models.ReviewProjects.Batches;
using IXVARO.Eda.Models.ReviewProjects.Creation;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Util.Progress;

namespace IXVARO.Eda.Models.ReviewProjects
{
    internal class ReviewManagementModelDependencyFactory : IReviewManagementModelDependencyFactory, IReviewRetrieverFactory, IReviewUpdaterFactory, IReviewDeleterFactory
    {

        /// <summary>
        /// Built the same way as in ReviewDeleterFactory: a new ReviewDeleter on each call.
        /// </summary>
        public IReviewDeleter CreateDeleter(IEdaCaseRepositoryFactory edaCaseRepositoryFactory)
        {
            return new ReviewDeleter(edaCaseRepositoryFactory);
        }

        public IReviewRetriever CreateReviewRetriever(IEdaCaseRepositoryFactory edaCaseRepositoryFactory)
        {
            // Each call builds two separate ProgressCalculator instances, one for the review info
            // factory and one for the batch detail factory.
            return new ReviewRetriever(edaCaseRepositoryFactory, new ReviewInfoFactory(new ProgressCalculator(), new RichnessCalculator()), new BatchDetailFactory(new ProgressCalculator()));
        }

        public IReviewUpdater CreateUpdater(IEdaCaseRepositoryFactory edaCaseRepositoryFactory,
            IReviewDocumentSelector reviewDocumentSelector,
            IReviewCreationProcessor reviewCreationProcessor, IReviewDeleter reviewDeleter)
        {
            // The validator is always a new ReviewCreationValidator. The document selector,
            // creation processor and deleter come from the caller.
            return new ReviewUpdater(
                edaCaseRepositoryFactory, 
                reviewDocumentSelector, 
                reviewCreationProcessor, 
                new ReviewCreationValidator(new SampleTypeCountGenerator()),
                reviewDeleter);
        }
    }
}
