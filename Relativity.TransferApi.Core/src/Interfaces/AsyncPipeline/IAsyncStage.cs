using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.AsyncPipeline
{
	/// <summary>
	/// One stage of an async pipeline: prepared by InitAsync, then run by StartAsync.
	/// </summary>
	internal interface IAsyncStage
	{
		Task InitAsync(CancellationToken token);

		Task StartAsync(CancellationToken token);
	}
}
