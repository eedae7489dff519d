/*
 * Builds each RelativityReader through ActivatorUtilities, which uses the configuration and token
 * passed to Create and resolves the other constructor argument, RelativityManager, from the
 * service provider.
 */
using Microsoft.Extensions.DependencyInjection;

using System;
using System.Threading;

namespace DiscoveryPortal.Jobs.Relativity.Source
{
	internal class RelativityReaderFactory : IRelativityReaderFactory
	{
		private readonly IServiceProvider services;

		public RelativityReaderFactory(IServiceProvider services)
		{
			this.services = services;
		}

		public IRelativityReader Create(RelativityOneSourceConfiguration configuration, CancellationToken cancellationToken) =>
			ActivatorUtilities.CreateInstance<RelativityReader>(services, configuration, cancellationToken);
	}
}
