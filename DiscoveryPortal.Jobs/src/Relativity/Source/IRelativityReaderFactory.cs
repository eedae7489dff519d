using System.Threading;

namespace DiscoveryPortal.Jobs.Relativity.Source
{
	/// <summary>
	/// Creates one reader per configuration and cancellation token.
	/// Takes the same configuration type as the One reader factory.
	/// </summary>
	internal interface IRelativityReaderFactory
	{
		IRelativityReader Create(RelativityOneSourceConfiguration configuration, CancellationToken cancellationToken);
	}
}
