namespace VELMELIA.Communicator
{
    /// <summary>
    /// Identifies a document on one side of a workflow (source or target); implemented by the
    /// value records that wrap each system's own document id.
    /// </summary>
    public interface IDocumentIdentifier
    {
    }
}
