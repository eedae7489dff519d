using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
    /// <summary>
    /// Builds batch creators.
    /// </summary>
    internal interface IBatchCreatorFactory
    {
        /// <summary>
        /// Creates a batch creator.
        /// </summary>
        IBatchCreator CreateFactory(IEdaCaseRepositoryFactory edaCaseRepositoryFactory);
    }
}
