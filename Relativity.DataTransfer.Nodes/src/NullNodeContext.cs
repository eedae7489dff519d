/*
 * Lazily created singleton context with an empty name and path and artifact ID -1. Because context
 * equality uses only the ID, the INodeContext overload treats it as equal to any context whose ID
 * is -1.
 */
using System;

namespace Relativity.DataTransfer.Nodes
{
    /// <inheritdoc />
    public sealed class NullNodeContext : NodeContextBase
    {
        private const int _DEAFULT_ARTIFACT_ID = -1;
        private static readonly Lazy<INodeContext> _lazy = new Lazy<INodeContext>(() => new NullNodeContext());

        /// <inheritdoc />
        public static INodeContext Instance => _lazy.Value;

        private NullNodeContext() : base(string.Empty, _DEAFULT_ARTIFACT_ID, string.Empty)
        {
        }
    }
}
