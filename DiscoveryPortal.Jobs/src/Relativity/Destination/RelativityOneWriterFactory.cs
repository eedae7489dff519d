/*
 * Builds a new RelativityOneWriter on each call, passing the job definition, destination
 * configuration and cancellation token directly, while the service provider supplies its other
 * constructor parameters.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace DiscoveryPortal.Jobs.Relativity.Destination;

internal class RelativityOneWriterFactory : IRelativityOneWriterFactory
{
	private readonly IServiceProvider services;

	public RelativityOneWriterFactory(IServiceProvider services)
	{
		this.services = services;
	}

	public IRelativityOneWriter Create(Domain.Jobs.JobDefinition jobDefinition, RelativityOneDestinationConfiguration configuration, System.Threading.CancellationToken cancellationToken)
	{
		return ActivatorUtilities.CreateInstance<RelativityOneWriter>(services, jobDefinition, configuration, cancellationToken);
	}
}
