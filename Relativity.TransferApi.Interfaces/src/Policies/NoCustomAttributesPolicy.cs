using System.Threading.Tasks;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Interfaces.Policies
{
	/// <summary>
	/// No custom attributes will be set.
	/// </summary>
	public sealed class NoCustomAttributesPolicy : ICustomAttributesPolicy
	{
		/// <inheritdoc />
		public Task SetAttributesCallbackAsync(IReadOnlyReference sourceItemReference, IReadWriteReference destinationItemReference) => Task.CompletedTask;
	}
}
