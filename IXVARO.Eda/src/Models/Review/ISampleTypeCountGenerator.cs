using IXVARO.Eda.Review;

namespace IXVARO.Eda.Models.Review
{
    /// <summary>
    /// Responsible for counting documents according to sample-types.
    /// </summary>
    public interface ISampleTypeCountGenerator
    {
        /// <summary>
        /// Gets the sample document count.
        /// </summary>
        /// <param name="sampleType">Type of the sample.</param>
        /// <param name="totalDocuments">The total documents.</param>
        /// <param name="percentOfDocuments">The percent of documents.</param>
        /// <param name="confidenceInterval">The confidence interval.</param>
        /// <param name="confidenceLevel">The confidence level.</param>
        /// <param name="fixedDocumentCount">The fixed document count.</param>
        /// <returns>Number of documents sampled.</returns>
        int GetSampleDocumentCount(
            SamplingTypes sampleType,
            int totalDocuments,
            decimal percentOfDocuments = 0,
            ConfidenceIntervals? confidenceInterval = null,
            ConfidenceLevels? confidenceLevel = null,
            int fixedDocumentCount = 0);
    }
}
