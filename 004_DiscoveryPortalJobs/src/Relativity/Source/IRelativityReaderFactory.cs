using System.Threading;

namespace DiscoveryPortal.Jobs.Relativity.Source
{
	/// <summary>
	/// Creates one reader per configuration and cancellation token.
	/// </summary>
	internal interface IRelativityReaderFactory
	{
		IRelativityReader Create(RelativityOneSourceConfiguration configuration, CancellationToken cancellationToken);
	}
}
