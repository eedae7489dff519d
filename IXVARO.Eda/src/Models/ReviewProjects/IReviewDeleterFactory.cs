using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Builds review deleters.
    /// </summary>
    internal interface IReviewDeleterFactory
    {
        /// <summary>
        /// Creates a review deleter.
        /// </summary>
        /// <param name="edaCaseRepositoryFactory">Repository factory.</param>
        /// <returns>A review deleter.</returns>
        IReviewDeleter CreateDeleter(IEdaCaseRepositoryFactory edaCaseRepositoryFactory);
    }
}
