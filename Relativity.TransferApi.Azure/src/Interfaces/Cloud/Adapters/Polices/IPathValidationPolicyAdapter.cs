/*
 * Supplies a Data Movement path-validation callback, and takes no policy input.
 */
using Microsoft.Azure.Storage.DataMovement;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Polices
{
    internal interface IPathValidationPolicyAdapter
    {
        ValidatePathCallbackAsync AdaptPolicy();
    }
}
