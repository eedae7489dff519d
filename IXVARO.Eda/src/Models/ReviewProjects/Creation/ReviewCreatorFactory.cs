/*
 * Assembles standard review creators and updaters for a case. Both paths build their own standard
 * document selector and creation processor from the same case and repository factory. The creator
 * is finished by the held object factory. The updater is finished by the dependency factory passed
 * in per call. The reviewDeleter is passed through unchanged, so whoever supplies it decides how
 * failed work is undone.
 */
using IXVARO.Eda.Models.ReviewProjects.Creation.Standard;
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
	internal class ReviewCreatorFactory : IReviewCreatorFactory
	{
		private readonly IReviewCreationProcessorFactory _reviewCreationProcessorFactory;
		private readonly IReviewCreatorObjectFactory _reviewCreatorObjectFactory;
		private readonly IReviewDocumentSelectorFactory _reviewDocumentSelectorFactory;

		public ReviewCreatorFactory(IReviewDocumentSelectorFactory reviewDocumentSelectorFactory,
			IReviewCreatorObjectFactory reviewCreatorObjectFactory,
			IReviewCreationProcessorFactory reviewCreationProcessorFactory)
		{
			_reviewDocumentSelectorFactory = reviewDocumentSelectorFactory;
			_reviewCreatorObjectFactory = reviewCreatorObjectFactory;
			_reviewCreationProcessorFactory = reviewCreationProcessorFactory;
		}

		public IReviewCreator CreateStandardReviewCreator(IEdaCase edaCase,
			IEdaCaseRepositoryFactory edaCaseRepositoryFactory, IReviewDeleter reviewDeleter)
		{
			// A fresh selector and processor are built on each call, so creators and updaters
			// never share them.
			var reviewDocumentSelector =
				_reviewDocumentSelectorFactory.CreateStandardReviewDocumentSelector(edaCase, edaCaseRepositoryFactory);
			var reviewCreationProcessor = 
				_reviewCreationProcessorFactory.CreateStandardReviewCreationProcessor(edaCaseRepositoryFactory);
			
			return _reviewCreatorObjectFactory.CreateReviewCreator(edaCase, edaCaseRepositoryFactory, reviewDocumentSelector,
				reviewCreationProcessor, reviewDeleter);
		}

        public IReviewUpdater CreateStandardReviewUpdater(IEdaCase edaCase, IEdaCaseRepositoryFactory edaCaseRepositoryFactory,
			IReviewManagementModelDependencyFactory reviewManagementModelDependencyFactory, IReviewDeleter reviewDeleter)
        {
			var reviewDocumentSelector =
				_reviewDocumentSelectorFactory.CreateStandardReviewDocumentSelector(edaCase, edaCaseRepositoryFactory);
			var reviewCreationProcessor =
				_reviewCreationProcessorFactory.CreateStandardReviewCreationProcessor(edaCaseRepositoryFactory);

			// The updater receives the same kinds of selector and processor as a creator, so
			// updates select and batch documents exactly as creation does.
			return reviewManagementModelDependencyFactory.CreateUpdater(edaCaseRepositoryFactory, reviewDocumentSelector,
				reviewCreationProcessor, reviewDeleter);
		}
	}
}
