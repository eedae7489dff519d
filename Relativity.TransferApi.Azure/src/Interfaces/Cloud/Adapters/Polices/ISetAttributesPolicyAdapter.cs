/*
 * Converts a custom attributes policy into the Data Movement SetAttributesCallbackAsync delegate.
 */
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Interfaces.Policies;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Polices
{
    internal interface ISetAttributesPolicyAdapter
    {
        SetAttributesCallbackAsync AdaptPolicy(ICustomAttributesPolicy customPolicy);
    }
}
