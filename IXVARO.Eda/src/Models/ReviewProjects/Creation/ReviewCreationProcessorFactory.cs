/*
 * Builds the standard review creation processor for a case, handing it a new BatchCreatorFactory.
 */
using IXVARO.Eda.Models.ReviewProjects.Creation.Standard;
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
	internal class ReviewCreationProcessorFactory : IReviewCreationProcessorFactory
	{
		public IStandardReviewCreationProcessor CreateStandardReviewCreationProcessor(IEdaCaseRepositoryFactory edaCaseRepositoryFactory)
		{
			return new StandardReviewCreationProcessor(edaCaseRepositoryFactory , new BatchCreatorFactory());
		}
	}
}
