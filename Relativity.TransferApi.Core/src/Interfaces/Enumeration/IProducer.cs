using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration
{
	/// <summary>
	/// Produces the items that follow from one input (e.g. the children of a remote directory).
	/// </summary>
	internal interface IProducer<in T>
	{
		Task ProduceAsync(T input, CancellationToken cancellationToken);
	}
}
