/*
 * Callback raised with the container when its write starts.
 */
namespace DiscoveryPortal.DalveVan.Upload;

public delegate void UploadContainerWriteStartDelegate(UploadContainer uploadContainer);
