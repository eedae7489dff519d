namespace Relativity.TransferApi.Core.Enumeration.Enumerators.Selectors;

using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Enumerators;

/// <summary>
/// Selects only files in non recursive manner.
/// </summary>
internal class TopLevelEnumerationSelector : IEnumerationNodeSelector
{
    /// <inheritdoc />
    public bool AddToResult(INode node) => node is IFile;

    /// <inheritdoc />
    public bool AddToEnumerate(INode node) => false;
}
