/*
 * Callback raised when a container's write completes, with its uploaded byte count.
 */
namespace DiscoveryPortal.DalveVan.Upload;

public delegate void UploadContainerWriteCompleteDelegate(UploadContainer uploadContainer, long bytesUploaded);
