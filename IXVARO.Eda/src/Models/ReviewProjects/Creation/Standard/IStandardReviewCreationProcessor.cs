namespace IXVARO.Eda.Models.ReviewProjects.Creation.Standard
{
    /// <summary>
    /// Turns the documents chosen for a standard review into batches.
    /// </summary>
    internal interface IStandardReviewCreationProcessor : IReviewCreationProcessor
    {
    }
}
