/*
 * Reports a document's near-duplicate grouping: whether it is the master, the int identifying its
 * master, and an integer similarity score.
 */
namespace EdaIntegrationContract.NearDuplicate
{
    public interface INearDupeMetadata
    {
        bool IsMaster { get; }
        int Master { get; }
        int Similarity { get; }
    }
}
