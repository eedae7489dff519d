/*
 * Builds a BatchCreator for one case, taking the case from the repository factory and supplying
 * new name and sort helpers.
 */
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
	internal class BatchCreatorFactory : IBatchCreatorFactory
	{
		public IBatchCreator CreateFactory(IEdaCaseRepositoryFactory edaCaseRepositoryFactory)
		{
			return new BatchCreator(edaCaseRepositoryFactory.EdaCase, edaCaseRepositoryFactory,new BatchNameGenerator(),new BatchingTypeSortConverter());
		}
	}
}
