namespace Relativity.TransferApi.Core.Enumeration.Adapters;

using System;
using Relativity.DataTransfer.Nodes;

/// <summary>
/// Marks directories abstraction version to cache absolute path.
/// </summary>
internal class CachedDirectoryNode : DirectoryNode
{
    private readonly Lazy<string> _cachedAbsolutePath;

    /// <summary>
    /// Initializes a new instance of the <see cref="CachedDirectoryNode"/> class.
    /// </summary>
    internal CachedDirectoryNode(string name, INode parentNode, DateTime modified)
        : base(name, parentNode, modified)
    {
        // The path is built once on first access; it relies on the parent's path not changing
        // afterwards.
        _cachedAbsolutePath = new Lazy<string>(() => base.AbsolutePath);
    }

    /// <summary>
    /// Gets file path.
    /// </summary>
    public override string AbsolutePath => _cachedAbsolutePath.Value;
}
