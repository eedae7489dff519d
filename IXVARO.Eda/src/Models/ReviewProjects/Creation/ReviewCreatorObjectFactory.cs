/*
 * Builds a ReviewCreator from a caller-supplied selector, processor and deleter. It adds a new
 * data creator factory and a validator that uses a sample type count generator.
 */
using IXVARO.Eda.Models.Review;
using IXVARO.Eda.Models.ReviewProjects.Creation.Standard;
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
	internal class ReviewCreatorObjectFactory : IReviewCreatorObjectFactory
	{
		public IReviewCreator CreateReviewCreator(IEdaCase edaCase, IEdaCaseRepositoryFactory edaCaseRepositoryFactory,
			IReviewDocumentSelector reviewDocumentSelector, IReviewCreationProcessor reviewCreationProcessor, IReviewDeleter reviewDeleter)
		{
			return new ReviewCreator(edaCaseRepositoryFactory,
				new ReviewDataCreatorFactory(), reviewDocumentSelector, reviewCreationProcessor,
				new ReviewCreationValidator(new SampleTypeCountGenerator()), reviewDeleter);
		}
	}
}
