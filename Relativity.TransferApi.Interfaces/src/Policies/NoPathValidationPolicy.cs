/*
 * A path validation policy that accepts every path: it returns an already completed task and never
 * throws.
 */
using System.Threading.Tasks;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Interfaces.Policies
{
	internal sealed class NoPathValidationPolicy : IPathValidationPolicy
	{
		/// <inheritdoc />
		public Task ValidatePathAsync(IReadOnlyReference transferItemReference) => Task.CompletedTask;
	}
}
