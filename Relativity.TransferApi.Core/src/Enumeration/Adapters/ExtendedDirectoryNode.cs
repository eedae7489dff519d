namespace Relativity.TransferApi.Core.Enumeration.Adapters;

using System;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration;

/// <summary>
/// Marker class to extend features for directories during enumeration state.
/// </summary>
internal sealed class ExtendedDirectoryNode : CachedDirectoryNode, IExtendedDirectory
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ExtendedDirectoryNode"/> class.
    /// </summary>
    internal ExtendedDirectoryNode(string name, INode parentNode, DateTime modified, bool isEmpty)
        : base(name, parentNode, modified)
    {
        // Fixed at construction; the enumerator learns whether a directory is empty only when its
        // own enumeration ends, and creates a new node then.
        IsEmpty = isEmpty;
    }

    /// <summary>
    /// Gets an indicator of the node being empty or not.
    /// </summary>
    public bool IsEmpty { get; }
}
