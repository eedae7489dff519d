/*
 * Turns the path validation policy into the Azure SDK path-validation callback. The policy is
 * fixed in the constructor, so AdaptPolicy takes no argument. Each item is converted before the
 * policy sees it. The callback returns only a Task, so a rejected path can only be signalled by an
 * exception.
 */
using System.Threading.Tasks;
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Polices;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Policies;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.Policies
{
	/// <summary>
	/// Adapts Core <see cref="IPathValidationPolicy"/> to Azure SDK <see cref="ValidatePathCallbackAsync"/>
	/// </summary>
	internal sealed class PathValidationPolicyAdapter : IPathValidationPolicyAdapter
	{
		private readonly ITransferItemConverter _transferItemConverter;
		private readonly IPathValidationPolicy _policy;

		internal PathValidationPolicyAdapter(ITransferItemConverter transferItemConverter, IPathValidationPolicy policy)
		{
			_transferItemConverter = transferItemConverter;
			_policy = policy;
		}
		
		public ValidatePathCallbackAsync AdaptPolicy()
		{
			return (transferItemReference) =>
			{
				// The conversion runs outside the async method, so a converter exception is thrown
				// when the callback is invoked, not inside the task.
				var adaptedTransferItemReference = _transferItemConverter.Convert(transferItemReference);
				return ValidatePathAsync(_policy, adaptedTransferItemReference);
			};
		}

		private static async Task ValidatePathAsync(IPathValidationPolicy policy, IReadOnlyReference transferItemReference)
		{
			// An exception thrown by the policy surfaces through the awaited task that the SDK
			// receives.
			await policy.ValidatePathAsync(transferItemReference).ConfigureAwait(false);
		}
	}
}
