/*
 * Turns upload containers into containers, needs initialization first, and offers an asynchronous
 * Complete.
 */
using System.Threading.Tasks;
using VELMELIA.Communicator;

namespace DiscoveryPortal.DalveVan.Upload;

public interface IManifestProcessor : IDataProcessor<UploadContainer, UploadContainer>, IRequireInitialization
{
    Task Complete();
}
