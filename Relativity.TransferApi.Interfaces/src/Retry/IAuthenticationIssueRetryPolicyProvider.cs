namespace Relativity.TransferApi.Interfaces.Retry
{
	using System.Threading;
	using global::Polly;

	/// <summary>
	/// Provides methods to get <see cref="IAsyncPolicy"/> that responsible for processing of authentication issues.
	/// </summary>
	internal interface IAuthenticationIssueRetryPolicyProvider
	{
		/// <summary>
		/// Creates a new instance of <see cref="IAsyncPolicy"/> based on provided <see cref="CancellationToken"/>.
		/// </summary>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <returns>Instance of <see cref="IAsyncPolicy"/>.</returns>
		IAsyncPolicy Create(CancellationToken cancellationToken);
	}
}
