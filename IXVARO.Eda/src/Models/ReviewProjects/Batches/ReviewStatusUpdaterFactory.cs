/*
 * Builds a ReviewStatusUpdater for the given case repository factory, creating a new
 * JobManagerFactory on each call.
 */
using IXVARO.Eda.Models.Jobs;
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects.Batches
{
    internal class ReviewStatusUpdaterFactory : IReviewStatusUpdaterFactory
    {
        public IReviewStatusUpdater CreateReviewStatusUpdater(IEdaCaseRepositoryFactory edaCaseRepositoryFactory)
        {
            return new ReviewStatusUpdater(edaCaseRepositoryFactory, new JobManagerFactory());
        }
    }
}
