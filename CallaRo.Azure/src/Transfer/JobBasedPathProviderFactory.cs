/*
 * Creates a path provider that reads job details through a new job registration over the given
 * transfer service connector; each call builds fresh instances and shares nothing between them.
 */
using CallaRo.Azure.Interfaces;
using CallaRo.Azure.Jobs;
using CallaRo.Azure.Transfer.Interfaces;
using CallaRo.Core.Interfaces.Backend.Connectors;
using Serilog;

namespace CallaRo.Azure.Transfer
{
	internal class JobBasedPathProviderFactory : IJobPathProviderFactory
	{
		/// <inheritdoc cref="IJobPathProviderFactory.Create"/>
		public IJobBasedPathProvider Create(ITransferServiceConnector tsc, ILogger logger)
		{
			JobRegistration jobRegistration = new JobRegistration(tsc);
			return new JobBasedBasedPathProvider(jobRegistration, logger);
		}
	}
}
