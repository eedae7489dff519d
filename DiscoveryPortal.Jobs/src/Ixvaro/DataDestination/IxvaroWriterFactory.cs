/*
 * Builds writers through ActivatorUtilities, which takes the job id, configuration and token as
 * given and resolves the repositories from the service provider.
 */
using DiscoveryPortal.Domain.Jobs;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading;

namespace DiscoveryPortal.Jobs.Ixvaro.DataDestination;
internal class IxvaroWriterFactory : IIxvaroWriterFactory
{
	private readonly IServiceProvider services;

	public IxvaroWriterFactory(IServiceProvider services)
	{
		this.services = services;
	}

	/// <summary>
	/// Each call returns a fresh writer whose running totals start at zero.
	/// </summary>
	public IIxvaroWriter Create(JobDefinitionId jobDefinitionId, IxvaroTargetConfiguration configuration, CancellationToken cancellationToken)
		=> ActivatorUtilities.CreateInstance<IxvaroWriter>(services, jobDefinitionId, configuration, cancellationToken);
}
