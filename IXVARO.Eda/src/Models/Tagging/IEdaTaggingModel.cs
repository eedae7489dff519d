namespace IXVARO.Eda.Models.Tagging
{
    /// <summary>
    /// The case's tagging model: tag definitions, tagging of documents, exceptions and searches,
    /// and the tag data read back for reports and exports.
    /// </summary>
    public interface IEdaTaggingModel : ITagModifier, IDocumentTagModifier, ITagDataRetriever
    {
    }
}
