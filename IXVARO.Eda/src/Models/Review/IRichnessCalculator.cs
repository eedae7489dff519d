namespace IXVARO.Eda.Models.Review
{
    /// <summary>
    /// Calculates the document richness.
    /// </summary>
    internal interface IRichnessCalculator
    {
        /// <summary>
        /// Calculates the document richness from the percentage of tagged documents.
        /// </summary>
        /// <param name="positiveDocuments">The positive documents.</param>
        /// <param name="totalDocuments">The total documents.</param>
        double Calculate(int positiveDocuments, int totalDocuments);
    }
}
