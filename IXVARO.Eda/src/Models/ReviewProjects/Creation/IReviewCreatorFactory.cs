/*
 * Builds the standard review creator and updater for a case; both take the case, a repository
 * factory and a review deleter.
 */
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
    /// <summary>
    /// Factory class for review creators.
    /// </summary>
    internal interface IReviewCreatorFactory
    {
        IReviewCreator CreateStandardReviewCreator(IEdaCase edaCase, IEdaCaseRepositoryFactory edaCaseRepositoryFactory, 
            IReviewDeleter reviewDeleter);

        /// <summary>
        /// Unlike the creator, the updater also needs the review management dependency factory.
        /// </summary>
        IReviewUpdater CreateStandardReviewUpdater(IEdaCase edaCase, IEdaCaseRepositoryFactory edaCaseRepositoryFactory,
            IReviewManagementModelDependencyFactory reviewManagementModelDependencyFactory, IReviewDeleter reviewDeleter);
    }
}
