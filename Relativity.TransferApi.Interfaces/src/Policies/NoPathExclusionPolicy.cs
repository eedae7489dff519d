using System.Threading.Tasks;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Interfaces.Policies
{
	/// <summary>
	/// A convenience exclusion policy which doesn't exclude any files
	/// </summary>
	public class NoPathExclusionPolicy : IFileExclusionPolicy
	{
		/// <summary>
		/// Always yields false, so no source item is ever excluded. This is the default exclusion
		/// policy.
		/// </summary>
		private static System.Func<object, Task<bool>> NoExclusion => (_) => Task.FromResult(false);
		/// <inheritdoc />
		public async Task<bool> ShouldExcludeAsync(IReadOnlyReference sourceItemReference) => await NoExclusion(sourceItemReference).ConfigureAwait(false);
	}
}
