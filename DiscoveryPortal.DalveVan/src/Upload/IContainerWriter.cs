/*
 * Data writer for upload containers. Events carrying the container report when its write starts,
 * how many bytes have been uploaded, and when the write completes.
 */
using VELMELIA.Communicator;

namespace DiscoveryPortal.DalveVan.Upload;

public interface IContainerWriter : IDataWriter<UploadContainer>
{
    event UploadContainerWriteCompleteDelegate UploadContainerWriteComplete;

    event UploadContainerWriteProgressDelegate UploadContainerWriteProgress;

    event UploadContainerWriteStartDelegate UploadContainerWriteStart;
}
