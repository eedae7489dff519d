/*
 * Runs several pipelines side by side as one: initialization and execution go to every inner
 * pipeline and finish when all have finished; with no pipelines, both return completed tasks.
 */
using System.Linq;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;

namespace Relativity.TransferApi.Core.AsyncPipeline
{
	internal class CompositePipeline : IAsyncPipeline
	{
		private readonly IAsyncPipeline[] _asyncPipelines;

		public CompositePipeline(params IAsyncPipeline[] asyncPipelines)
		{
			_asyncPipelines = asyncPipelines;
		}

		public Task InitAsync()
		{
			return Task.WhenAll(_asyncPipelines.Select(pipeline => pipeline.InitAsync()));
		}

		public Task ExecuteAsync()
		{
			return Task.WhenAll(_asyncPipelines.Select(pipeline => pipeline.ExecuteAsync()));
		}
	}
}
