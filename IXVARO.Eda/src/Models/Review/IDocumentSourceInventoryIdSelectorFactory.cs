namespace IXVARO.Eda.Models.Review
{
    /// <summary>
    /// Factory for creating a choosers of inventory items for documents with provided parameters.
    /// </summary>
    public interface IDocumentSourceInventoryIdSelectorFactory
    {
        /// <summary>
        /// Creates the chooser.
        /// </summary>
        /// <returns>Document source inventory id chooser.</returns>
        IDocumentSourceInventoryIdSelector CreateChooser(IEdaCase edaCase);
    }
}
