/*
 * Builds a ReviewDeleter for the given case repository factory, returning a new deleter on each
 * call.
 */
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects
{
    internal class ReviewDeleterFactory : IReviewDeleterFactory
    {
        public IReviewDeleter CreateDeleter(IEdaCaseRepositoryFactory edaCaseRepositoryFactory)
        {
            return new ReviewDeleter(edaCaseRepositoryFactory);
        }
    }
}
