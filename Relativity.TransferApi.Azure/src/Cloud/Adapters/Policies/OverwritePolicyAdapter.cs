/*
 * Turns a file overwrite policy into the Azure SDK callback that decides whether an existing
 * destination is overwritten. Both source and destination are converted first, and the policy's
 * task is returned as is.
 */
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Polices;
using Relativity.TransferApi.Interfaces.Policies;
using ITransferItemConverter = Relativity.TransferApi.Core.Interfaces.Utility.ITransferItemConverter;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.Policies
{
	/// <summary>
	/// Adapts <see cref="IFileOverwritingPolicy"/> to Azure's ShouldOverwriteCallbackAsync
	/// </summary>
	internal sealed class OverwritePolicyAdapter : IOverwritePolicyAdapter
	{
		private readonly ITransferItemConverter _transferItemConverter;

		internal OverwritePolicyAdapter(ITransferItemConverter transferItemConverter)
		{
			_transferItemConverter = transferItemConverter;
		}

		public ShouldOverwriteCallbackAsync AdaptPolicy(IFileOverwritingPolicy policy)
		{
			return (source, destination) =>
			{
				var adaptedSource = _transferItemConverter.Convert(source);
				var adaptedDestination = _transferItemConverter.Convert(destination);
				// The policy's task is returned without awaiting it, so its result and any
				// exception reach the SDK unchanged.
				return policy.ShouldOverwriteAsync(adaptedSource, adaptedDestination);
			};
		}		
	}
}
