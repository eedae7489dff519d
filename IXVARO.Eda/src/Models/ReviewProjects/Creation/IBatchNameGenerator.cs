using IXVARO.Eda.Review;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
    /// <summary>
    /// Generates batch names.
    /// </summary>
    internal interface IBatchNameGenerator
    {
        /// <summary>
        /// Generates the name of the batch.
        /// </summary>
        /// <param name="batchOrdinal">The batch ordinal.</param>
        string GenerateBatchName(int batchOrdinal, BatchingTypes batchingType, string groupNameSeed = null);
    }
}
