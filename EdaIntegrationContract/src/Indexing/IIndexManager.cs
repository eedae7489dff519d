/*
 * Exposes the index settings object through a getter, alongside a parameterless UpdateProperties
 * call.
 */
namespace EdaIntegrationContract.Indexing
{
    public interface IIndexManager
    {
        IIndexProperties Properties { get; }
        void UpdateProperties();
    }
}
