/*
 * Builds a new ReviewRetriever on each call, with review info and batch detail factories that
 * share one ProgressCalculator.
 */
using IXVARO.Eda.Models.Review;
using IXVARO.Eda.Models.ReviewProjects.Batches;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Util.Progress;

namespace IXVARO.Eda.Models.ReviewProjects
{
    internal class ReviewRetrieverFactory : IReviewRetrieverFactory
    {
        public IReviewRetriever CreateReviewRetriever(IEdaCaseRepositoryFactory edaCaseRepositoryFactory)
        {
            // This single calculator instance is passed to both factories below.
            var progressCalculator = new ProgressCalculator();
            return new ReviewRetriever(edaCaseRepositoryFactory, new ReviewInfoFactory(progressCalculator, new RichnessCalculator()), new BatchDetailFactory(progressCalculator));
        }
    }
}
