/*
 * Builds a ReviewUpdater from the caller's repository factory, document selector, creation
 * processor and deleter. It adds a new ReviewCreationValidator, so each updater validates with its
 * own instance.
 */
using IXVARO.Eda.Models.Review;
using IXVARO.Eda.Models.ReviewProjects.Creation;
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects
{
    internal class ReviewUpdaterFactory : IReviewUpdaterFactory
    {
        public IReviewUpdater CreateUpdater(IEdaCaseRepositoryFactory edaCaseRepositoryFactory, IReviewDocumentSelector reviewDocumentSelector,
            IReviewCreationProcessor reviewCreationProcessor, IReviewDeleter reviewDeleter)
        {
            // The validator is built the same way as in
            // ReviewManagementModelDependencyFactory.CreateUpdater.
            return new ReviewUpdater(
                edaCaseRepositoryFactory,
                reviewDocumentSelector,
                reviewCreationProcessor,
                new ReviewCreationValidator(new SampleTypeCountGenerator()),
                reviewDeleter);
        }
    }
}
