/*
 * Converts a file overwriting policy into the Data Movement ShouldOverwriteCallbackAsync delegate.
 */
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Interfaces.Policies;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Polices
{
    internal interface IOverwritePolicyAdapter
    {
        ShouldOverwriteCallbackAsync AdaptPolicy(IFileOverwritingPolicy policy);
    }
}
