using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Authentication.Validation
{
	/// <summary>
	/// Checks the credentials before a transfer starts; throws when they are not good enough.
	/// </summary>
	internal interface IAuthenticationValidator<in TCredentials>
	{
		Task ValidateAsync(TCredentials credentials);
	}
}
