/*
 * Builds a RelativityOneReader on each call, passing the configuration and cancellation token
 * explicitly while ActivatorUtilities resolves the RelativityOneManager from the service provider.
 */
using Microsoft.Extensions.DependencyInjection;

namespace DiscoveryPortal.Jobs.Relativity.Source;

internal class RelativityOneReaderFactory : IRelativityOneReaderFactory
{
  private readonly IServiceProvider services;

  public RelativityOneReaderFactory(IServiceProvider services)
  {
    this.services = services;
  }

  public IRelativityOneReader Create(RelativityOneSourceConfiguration configuration, CancellationToken cancellationToken)
  {
    return ActivatorUtilities.CreateInstance<RelativityOneReader>(services, configuration, cancellationToken);
  }
}
