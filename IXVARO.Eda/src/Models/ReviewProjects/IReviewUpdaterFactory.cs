using IXVARO.Eda.Models.ReviewProjects.Creation;
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Builds review updaters.
    /// </summary>
    internal interface IReviewUpdaterFactory
    {
        /// <summary>
        /// Creates a review updater.
        /// </summary>
        /// <param name="edaCaseRepositoryFactory">Repository factory.</param>
        /// <param name="reviewDocumentSelector">The review document selector.</param>
        /// <param name="reviewCreationProcessor">The review creation processor.</param>
        /// <param name="reviewDeleter">The review deleter.</param>
        /// <returns>A review updater.</returns>
        IReviewUpdater CreateUpdater(IEdaCaseRepositoryFactory edaCaseRepositoryFactory,
            IReviewDocumentSelector reviewDocumentSelector, IReviewCreationProcessor reviewCreationProcessor,
            IReviewDeleter reviewDeleter);
    }
}
