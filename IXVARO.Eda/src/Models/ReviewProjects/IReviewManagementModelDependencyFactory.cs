namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// The factories the review management model draws its retriever, updater and deleter from
    /// (one instance serves all three).
    /// </summary>
    internal interface IReviewManagementModelDependencyFactory : IReviewRetrieverFactory, IReviewUpdaterFactory, IReviewDeleterFactory
    {
    }
}
