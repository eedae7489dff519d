using System.Threading.Tasks;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Interfaces.Policies
{
	/// <summary>
	/// A convenience overwrite policy which overwrites all destination paths exists
	/// </summary>
	public class AlwaysOverwritePathPolicy : IFileOverwritingPolicy
	{
		/// <summary>
		/// Ignores both references and always completes synchronously with true, so every existing
		/// destination gets overwritten.
		/// </summary>
		private static System.Func<object, object, Task<bool>> Always => (_, __) => Task.FromResult(true);

		/// <inheritdoc />
		public async Task<bool> ShouldOverwriteAsync(IReadOnlyReference sourceItemReference, IReadOnlyReference destinationItemReference) => await Always(sourceItemReference, destinationItemReference).ConfigureAwait(false);
	}
}
