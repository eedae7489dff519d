/*
 * Builds a new ReviewSetup for the given case repository factory on each call.
 */
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects
{
    internal class ReviewSetupFactory : IReviewSetupFactory
    {
        public IReviewSetup CreateReviewSetup(IEdaCaseRepositoryFactory edaCaseRepositoryFactory)
        {
            return new ReviewSetup(edaCaseRepositoryFactory);
        }
    }
}
