/*
 * Pairs the near-duplicate settings object with a parameterless UpdateProperties call, in the same
 * shape as the index manager.
 */
namespace EdaIntegrationContract.NearDuplicate
{
    public interface INearDuplicateManager
    {
        INearDuplicateProperties Properties { get; }
        void UpdateProperties();
    }
}
