/*
 * Destinations for an upload, numbered in declaration order from zero.
 */
namespace DiscoveryPortal.DalveVan
{
    public enum UploadTarget
    {
        Review, // 0
        CloudExplore, // 1
        EsiaDesktop, // 2
    }
}
