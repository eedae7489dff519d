namespace CallaRo.Interfaces.Authentication
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	/// <summary>
	/// Supplied by the caller: the address of the instance hosting the transfer service and the
	/// credentials used to call it.
	/// </summary>
	public interface IRelativityAuthenticationProvider
	{
		/// <summary>
		/// Gets the base address of the instance (the transfer service lives under it).
		/// </summary>
		Uri BaseAddress { get; }

		/// <summary>
		/// Gets the credentials for the next request.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The credentials.</returns>
		Task<RelativityCredentials> GetCredentialsAsync(CancellationToken cancellationToken);
	}
}
