using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Builds review retrievers.
    /// </summary>
    internal interface IReviewRetrieverFactory
    {
        /// <summary>
        /// Creates a review retriever.
        /// </summary>
        /// <param name="edaCaseRepositoryFactory">Repository factory.</param>
        /// <returns>A review retriever.</returns>
        IReviewRetriever CreateReviewRetriever(IEdaCaseRepositoryFactory edaCaseRepositoryFactory);
    }
}
