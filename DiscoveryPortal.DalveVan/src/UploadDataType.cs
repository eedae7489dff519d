/*
 * Kinds of upload data. Values follow declaration order, so inserting a member shifts every later
 * number.
 */
namespace DiscoveryPortal.DalveVan
{
    public enum UploadDataType
    {
        Native, // 0
        LoadReady, // 1
        LoadReadyAutoProcessing, // 2
        QuaroVikLoadFile, // 3
        CloudConnectorM365, // 4
        CloudConnectorPurview, // 5
    }
}
