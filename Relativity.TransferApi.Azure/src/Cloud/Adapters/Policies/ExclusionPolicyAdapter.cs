/*
 * Turns a file exclusion policy into the Azure SDK callback that decides whether a file is
 * transferred. It converts the SDK's source item and inverts the policy's answer. The destination
 * is never passed to the policy.
 */
using System.Threading.Tasks;
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Policies;
using ITransferItemConverter = Relativity.TransferApi.Core.Interfaces.Utility.ITransferItemConverter;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.Policies
{
	/// <summary>
	/// Adapts <see cref="IFileExclusionPolicy"/> to Azure's ShouldTransferCallbackAsync
	/// </summary>
	internal class ExclusionPolicyAdapter : Interfaces.Cloud.Adapters.Polices.IExclusionPolicyAdapter
	{
		private readonly ITransferItemConverter _transferItemConverter;

		internal ExclusionPolicyAdapter(ITransferItemConverter transferItemConverter)
		{
			_transferItemConverter = transferItemConverter;
		}

		public ShouldTransferCallbackAsync AdaptPolicy(IFileExclusionPolicy policy)
		{
			// The conversion runs synchronously when the SDK invokes the callback, so a converter
			// exception is thrown directly rather than inside the returned task.
			return (source, destination) =>
			{
				var adaptedSource = _transferItemConverter.Convert(source);
				return ShouldTransferAsync(policy, adaptedSource);
			};
		}

		private static async Task<bool> ShouldTransferAsync(IFileExclusionPolicy policy, IReadOnlyReference adaptedSource)
		{
			// The answer is inverted: if ShouldExcludeAsync returns true, the callback returns
			// false and the file is skipped.
			return !await policy.ShouldExcludeAsync(adaptedSource).ConfigureAwait(false);
		}
	}
}
