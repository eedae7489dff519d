using Polly;
using Serilog;

namespace Relativity.TransferApi.Core.Interfaces.Retry
{
	internal interface ISetAttributePolicyProvider
	{
		/// <summary>
		/// Synchronous Polly policy; the logger is Serilog's, not this project's ILogger.
		/// </summary>
		ISyncPolicy Create(ILogger logger);
	}
}
