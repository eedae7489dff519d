/*
 * Combines exclusion policies with OR: an item is excluded as soon as any policy, asked in the
 * order given, says so.
 */
using System.Threading.Tasks;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Policies;

namespace Relativity.TransferApi.Core.Policies
{
	internal class CompositeExclusionPolicy : IFileExclusionPolicy
	{
		private readonly IFileExclusionPolicy[] _polices;

		public CompositeExclusionPolicy(params IFileExclusionPolicy[] polices)
		{
			_polices = polices;
		}

		public Task<bool> ShouldExcludeAsync(IReadOnlyReference sourceItemReference)
		{
			return ExecutePolices(sourceItemReference);
		}

		private async Task<bool> ExecutePolices(IReadOnlyReference sourceItemReference)
		{
			// Once one policy excludes the item, later policies are not called; with no policies
			// at all, the item is kept.
			foreach (IFileExclusionPolicy filter in _polices)
			{
				if (await filter.ShouldExcludeAsync(sourceItemReference).ConfigureAwait(continueOnCapturedContext: false))
				{
					return true;
				}
			}

			return false;
		}
	}
}
