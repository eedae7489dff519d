namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
    /// <summary>
    /// Selects document per the requirements specified with a provided review.
    /// </summary>
    internal interface IReviewDocumentSelector
    {
        /// <summary>
        /// Chooses the documents for review from search based upon tags and sampling techniques.
        /// </summary>
        /// <param name="review">The review.</param>
        /// <returns>Document selection results.</returns>
        ReviewDocumentSelectionResults ChooseDocumentsForReview(Review review);
    }
}
