/*
 * Keeps one current token guard. Refresh swaps in a new, uncancelled guard, and the constructor
 * calls Refresh, so Current is set from construction on.
 */
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Serilog;

namespace Relativity.TransferApi.Azure.Authentication
{
	internal sealed class AuthenticationTokenGuardRepository : IAuthenticationTokenGuardRepository
	{
		private readonly ILogger _logger;

		public AuthenticationTokenGuardRepository(ILogger logger)
		{
			_logger = logger;

			Refresh();
		}

		public IAuthenticationTokenGuard Current { get; private set; }

		public void Refresh()
		{
			Current = new AuthenticationTokenGuard(_logger);
		}
	}
}
