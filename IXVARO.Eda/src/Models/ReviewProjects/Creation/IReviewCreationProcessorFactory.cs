using IXVARO.Eda.Models.ReviewProjects.Creation.Standard;
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
    /// <summary>
    /// Builds instances of types that implement <see cref="IReviewCreationProcessor"/>.
    /// </summary>
    internal interface IReviewCreationProcessorFactory
    {
        /// <summary>
        /// Creates a standard review creation processor.
        /// </summary>
        /// <param name="edaCaseRepositoryFactory">Repository factory</param>
        /// <returns>Standard review creation processor.</returns>
        IStandardReviewCreationProcessor CreateStandardReviewCreationProcessor(IEdaCaseRepositoryFactory edaCaseRepositoryFactory);
    }
}
