namespace Relativity.TransferApi.Core.Enumeration.Enumerators.Selectors;

using Relativity.TransferApi.Core.Interfaces.Enumeration.Enumerators;


/// <inheritdoc cref="IEnumerationNodeSelectorFactory"/>
internal class EnumerationNodeSelectorFactory
{
    /// <summary>
    /// Chooses between descending into subdirectories and listing only the top level.
    /// </summary>
    private readonly bool _recursive;

    /// <summary>
    /// Initializes a new instance of the <see cref="EnumerationNodeSelectorFactory"/>  class.
    /// </summary>
    /// <param name="recursive">When true returns <see cref="RecursiveEnumerationSelector"/>, otherwise returns <see cref="TopLevelEnumerationSelector"/>.</param>
    public EnumerationNodeSelectorFactory(bool recursive)
    {
        _recursive = recursive;
    }

    /// <summary>
    /// Creates <see cref="IEnumerationNodeSelector"/>.
    /// </summary>
    public IEnumerationNodeSelector Create() => _recursive ? new RecursiveEnumerationSelector() : new TopLevelEnumerationSelector();
}
