/*
 * Callback signature receiving the document count when a load file write completes.
 */
namespace DiscoveryPortal.DalveVan.Project
{
    public delegate void LoadFileWriteCompletedDelegate(int documents);
}
