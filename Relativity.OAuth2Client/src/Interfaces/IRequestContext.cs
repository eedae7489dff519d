using System.Collections.Generic;

namespace Relativity.OAuth2Client.Interfaces
{
	/// <summary>
	/// Extra values sent with each token request of a provider.
	/// </summary>
	public interface IRequestContext
	{
		IReadOnlyDictionary<string, string> Properties { get; }
	}
}
