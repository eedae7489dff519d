using Microsoft.Extensions.DependencyInjection;

namespace DiscoveryPortal.DalveVan;

public static class DependencyInjection
{
    /// <summary>
    /// AuthenticationManager is resolved from a registered DalveVan, so that type must be
    /// registered too or GetService returns null and the lambda throws.
    /// </summary>
    public static void AddReview(this IServiceCollection services)
    {
        services.AddTransient<DiscoveryPortal.DalveVan.Upload.IReviewProcessorFactory, DiscoveryPortal.DalveVan.Upload.ReviewProcessorFactory>();
        // Transient here still hands back the same Authentication instance held by the resolved
        // DalveVan.
        services.AddTransient<DiscoveryPortal.DalveVan.Authentication.AuthenticationManager>(s => s.GetService<DiscoveryPortal.DalveVan.DalveVan>().Authentication);
    }

}
