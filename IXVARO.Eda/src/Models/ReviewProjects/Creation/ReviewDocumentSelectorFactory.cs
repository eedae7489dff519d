using IXVARO.Eda.Models.Review;
using IXVARO.Eda.Models.ReviewProjects.Creation.Standard;
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
	internal class ReviewDocumentSelectorFactory : IReviewDocumentSelectorFactory
	{
		/// <summary>
		/// Every selector gets new source-id selector and item chooser instances.
		/// </summary>
		public IStandardReviewDocumentSelector
			CreateStandardReviewDocumentSelector(IEdaCase edaCase, IEdaCaseRepositoryFactory edaCaseRepositoryFactory)
		{
			return new StandardReviewDocumentSelector(edaCase, edaCaseRepositoryFactory,
				new DocumentSourceInventoryIdSelectorFactory(),
				new ReviewItemChooser(new SampleTypeCountGenerator()));
		}
	}
}
