/*
 * Gives access to the current token guard and a way to replace it.
 */
namespace Relativity.TransferApi.Azure.Interfaces.Authentication
{
	internal interface IAuthenticationTokenGuardRepository
	{
		IAuthenticationTokenGuard Current { get; }

		void Refresh();
	}
}
