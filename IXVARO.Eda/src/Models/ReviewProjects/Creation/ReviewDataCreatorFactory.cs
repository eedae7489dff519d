/*
 * Creates a ReviewDataCreator bound to the given case repository factory.
 */
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
	internal class ReviewDataCreatorFactory : IReviewDataCreatorFactory
	{
		public IReviewDataCreator CreateReviewDataCreator(IEdaCaseRepositoryFactory edaCaseRepositoryFactory)
		{
			return new ReviewDataCreator(edaCaseRepositoryFactory);
		}
	}
}
