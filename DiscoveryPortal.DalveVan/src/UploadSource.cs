/*
 * Sources an upload can come from. Values follow declaration order, so inserting a member
 * renumbers later ones.
 */
namespace DiscoveryPortal.DalveVan
{
    public enum UploadSource
    {
        IXVARO, // 0
        Concordance, // 1
        NativeFiles, // 2
        Explore, // 3
        ESIA, // 4
        LoadFiles, // 5
        CloudConnectorM365, // 6
        CloudConnectorPurview, // 7
    }
}
