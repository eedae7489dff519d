using System.Threading.Tasks;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Interfaces.Policies
{
	/// <summary>
	/// A convenience overwrite policy which specifies to never overwrite any destinations files
	/// </summary>
	public class NeverOverwritePathPolicy : IFileOverwritingPolicy
	{
		/// <summary>
		/// Ignores both references and always completes synchronously with false. This instance
		/// backs Constants.DefaultOverwritingPolicy.
		/// </summary>
		private static System.Func<object, object, Task<bool>> Never => (_, __) => Task.FromResult(false);
		/// <inheritdoc />
		public async Task<bool> ShouldOverwriteAsync(IReadOnlyReference sourceItemReference, IReadOnlyReference destinationItemReference) => await Never(sourceItemReference, destinationItemReference).ConfigureAwait(false);
	}
}
