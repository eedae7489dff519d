/*
 * Callback reporting an uploaded byte count while a container is being written.
 */
namespace DiscoveryPortal.DalveVan.Upload;

public delegate void UploadContainerWriteProgressDelegate(UploadContainer uploadContainer, long bytesUploaded);
