/*
 * Project modes for an upload. Numbers come from declaration order as noted beside each member, so
 * reordering or inserting members changes the stored values.
 */
namespace DiscoveryPortal.DalveVan
{
    public enum UploadProjectType
    {
        New, // 0
        Existing, // 1
        Contact, // 2
        AutoSlack, // 3
        AutoLoadFile, // 4
        AutoUfdr, // 5
        AutoQuaroVikSlack, // 6
        AutoQuaroVikUfdr, // 7
        AutoQuaroVikLoadFile, // 8
        CloudConnectorM365, // 9
        CloudConnectorPurview, // 10
    }
}
