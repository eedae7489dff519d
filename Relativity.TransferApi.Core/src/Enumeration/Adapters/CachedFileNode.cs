namespace Relativity.TransferApi.Core.Enumeration.Adapters;

using System;
using Relativity.DataTransfer.Nodes;

/// <summary>
/// Marks files abstraction version to properly cache their absolute path.
/// </summary>
internal class CachedFileNode : FileNode
{
    private readonly Lazy<string> _cachedAbsolutePath;

    /// <summary>
    /// Initializes a new instance of the <see cref="CachedFileNode"/> class.
    /// </summary>
    internal CachedFileNode(string name, INode parentNode, DateTime modified, long size)
        : base(name, parentNode, modified, size)
    {
        // Same one-time path caching as for directories, which saves rebuilding long parent chains
        // for every file.
        _cachedAbsolutePath = new Lazy<string>(() => base.AbsolutePath);
    }

    /// <summary>
    /// Gets file path.
    /// </summary>
    public override string AbsolutePath => _cachedAbsolutePath.Value;
}
