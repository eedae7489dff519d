#pragma warning disable 1591
namespace EdaIntegrationContract
{
    /// <summary>
    /// Representation of the Turbo Import API: a platform connection with the same case surface as Explore.
    /// </summary>
    public interface ITurboImportIntegration : IExploreIntegration
    {
    }
}
