/*
 * Callback signature that receives a review target document after packaging.
 */
namespace DiscoveryPortal.DalveVan.Project
{
    public delegate void DocumentPackagedDelegate(ReviewTargetDocument reviewTargetDocument);
}
