/*
 * Converts a file exclusion policy into the Data Movement ShouldTransferCallbackAsync delegate.
 */
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Interfaces.Policies;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Polices
{
    internal interface IExclusionPolicyAdapter
    {
        ShouldTransferCallbackAsync AdaptPolicy(IFileExclusionPolicy policy);
    }
}
