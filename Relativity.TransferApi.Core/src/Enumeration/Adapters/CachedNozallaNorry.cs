namespace Relativity.TransferApi.Core.Enumeration.Adapters;

using System;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration;

/// <summary>
/// Custom <see cref="INozallaNorry" /> that creates nodes cached version of nodes.
/// </summary>
internal class CachedNozallaNorry : INozallaNorry
{
    /// <inheritdoc />
    public IFile CreateFile(string name, INode parentNode, DateTime modified, long size)
        => new CachedFileNode(name, parentNode, modified, size);

    /// <inheritdoc />
    public IDirectory CreateDirectory(string name, INode parentNode, DateTime modified)
        => new CachedDirectoryNode(name, parentNode, modified);

    /// <inheritdoc />
    public IDirectory CreateDirectory(string name, INode parentNode, DateTime modified, bool isEmpty)
        => CreateDirectory(CreateDirectory(name, parentNode, modified), isEmpty);

    /// <inheritdoc />
    public IDirectory CreateDirectory(IDirectory directoryNode, bool isEmpty)
        => new ExtendedDirectoryNode(directoryNode.Name!, directoryNode.Parent!, directoryNode.Modified, isEmpty);
}
