namespace IXVARO.Eda.Models.ReviewProjects.Creation.Standard
{
    /// <summary>
    /// Chooses the documents of a standard review.
    /// </summary>
    internal interface IStandardReviewDocumentSelector : IReviewDocumentSelector
    {
    }
}
