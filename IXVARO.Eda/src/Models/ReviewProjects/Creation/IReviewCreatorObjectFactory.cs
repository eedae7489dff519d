using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
    /// <summary>
    /// Builds instances of types that implement <see cref="IReviewCreator"/>.
    /// </summary>
    internal interface IReviewCreatorObjectFactory
    {
        /// <summary>
        /// Creates a review creator.
        /// </summary>
        /// <param name="edaCase">The eda case.</param>
        /// <param name="edaCaseRepositoryFactory">Repository factory.</param>
        /// <param name="reviewDocumentSelector">The review document selector.</param>
        /// <param name="reviewCreationProcessor">The review creation processor.</param>
        /// <returns>A review creator instance.</returns>
        IReviewCreator CreateReviewCreator(IEdaCase edaCase, IEdaCaseRepositoryFactory edaCaseRepositoryFactory,
            IReviewDocumentSelector reviewDocumentSelector, IReviewCreationProcessor reviewCreationProcessor,
            IReviewDeleter reviewDeleter);
    }
}
