/*
 * Context that requires a non-blank fileshare name and path, checked after the base constructor
 * has stored them; a blank value throws ArgumentException with the parameter name as its message.
 * The artifact ID is not checked.
 */
using System;

namespace Relativity.DataTransfer.Nodes
{
    /// <inheritdoc cref="NodeContextBase" />
    public sealed class NodeContext : NodeContextBase
    {
        /// <inheritdoc />
        public NodeContext(string fileshareName, int artifactId, string filesharePath) : base(fileshareName, artifactId, filesharePath)
        {
            if (string.IsNullOrWhiteSpace(fileshareName))
            {
                throw new ArgumentException(nameof(fileshareName));
            }
            if (string.IsNullOrWhiteSpace(filesharePath))
            {
                throw new ArgumentException(nameof(filesharePath));
            }
        }
    }
}
