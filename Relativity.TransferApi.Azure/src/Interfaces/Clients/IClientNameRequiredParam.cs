/*
 * Builder step where setting a client name returns the next builder stage.
 */
namespace Relativity.TransferApi.Azure.Interfaces.Clients
{
	public interface IClientNameRequiredParam<out T>
	{
		T WithClientName(string clientName);
	}
}
