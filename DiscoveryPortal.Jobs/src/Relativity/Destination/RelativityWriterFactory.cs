/*
 * Creates RelativityWriter objects for jobs through dependency injection.
 */
using System;
using System.Threading;
using DiscoveryPortal.Domain.Jobs;
using Microsoft.Extensions.DependencyInjection;

namespace DiscoveryPortal.Jobs.Relativity.Destination;

internal class RelativityWriterFactory : IRelativityWriterFactory
{
    private readonly IServiceProvider services;

    public RelativityWriterFactory(IServiceProvider services)
    {
        this.services = services;
    }

    public IRelativityWriter Create(JobDefinition jobDefinition, RelativityDestinationConfiguration configuration,
        CancellationToken cancellationToken)
    {
        // Each call returns a new writer: constructor parameters matching the array's argument
        // types take these values, and the rest are resolved from the container.
        return ActivatorUtilities.CreateInstance<RelativityWriter>(services,
            [jobDefinition, configuration, cancellationToken]);
    }
}
