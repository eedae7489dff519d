namespace Relativity.TransferApi.Core.Enumeration.Enumerators.Selectors;

using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Enumerators;

/// <summary>
/// Selects all nodes in recursive manner. Empty directories are selected as 'Add and enumerate'.
/// Before using setup <see cref="ExtendedDirectoryNode"/>,
/// otherwise <see cref="AddToResult(INode)"/> and <see cref="AddToEnumerate(INode)"/> will be false for all directories.
/// </summary>
internal class RecursiveEnumerationSelector : IEnumerationNodeSelector
{
    /// <inheritdoc />
    public bool AddToResult(INode node)
    {
        // Non-empty directories are not results themselves; their files and empty subdirectories
        // are.
        return node switch
        {
            // Files and empty directories count
            IFile => true,
            IExtendedDirectory { IsEmpty: true } => true,
            _ => false
        };
    }

    /// <inheritdoc />
    public bool AddToEnumerate(INode node)
    {
        //  Empty directories don't need enumeration
        return node is IExtendedDirectory { IsEmpty: false };
    }
}
