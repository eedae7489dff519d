using IXVARO.Eda.Repositories.Objects;

namespace IXVARO.Eda.Models.ReviewProjects.Batches
{
    /// <summary>
    /// Responsible for creating batch detail objects.
    /// </summary>
    internal interface IBatchDetailFactory
    {
        /// <summary>
        /// Creates the specified batch detail object.
        /// </summary>
        /// <param name="batchDetailObject">The batch detail object.</param>
        /// <returns>Batch detail object.</returns>
        BatchDetail Create(BatchDetailObject batchDetailObject);
    }
}
