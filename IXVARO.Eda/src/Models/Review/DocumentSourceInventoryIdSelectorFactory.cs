/*
 * Creates a new DocumentSourceInventoryIdSelector bound to the given case on each call.
 */
namespace IXVARO.Eda.Models.Review
{
    public class DocumentSourceInventoryIdSelectorFactory : IDocumentSourceInventoryIdSelectorFactory
    {
        public IDocumentSourceInventoryIdSelector CreateChooser(IEdaCase edaCase)
        {
            return new DocumentSourceInventoryIdSelector(edaCase);
        }
    }
}
