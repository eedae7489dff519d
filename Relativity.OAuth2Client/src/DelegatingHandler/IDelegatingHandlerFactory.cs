using Relativity.OAuth2Client.Interfaces;

namespace Relativity.OAuth2Client.DelegatingHandler
{
	/// <summary>
	/// The factory is part of the internals of the solution.
	/// </summary>
	internal interface IDelegatingHandlerFactory
	{
		/// <summary>
		/// Returns a handler that wraps innerHandler, so requests pass through it first.
		/// </summary>
		System.Net.Http.DelegatingHandler GetDelegatingHandler(System.Net.Http.HttpMessageHandler innerHandler);
	}
}
