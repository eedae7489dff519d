/*
 * Fluent step that takes a container name and an account base URI and returns the node builder.
 */
using System;
using Relativity.TransferApi.Core.Nodes;

namespace Relativity.TransferApi.Azure.Interfaces.Nodes
{
    public interface IContextBuilder
    {
        INodeBuilder WithContext(string containerName, Uri accountBaseAddress);
    }
}
