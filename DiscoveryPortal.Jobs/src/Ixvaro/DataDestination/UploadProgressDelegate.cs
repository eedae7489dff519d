/*
 * Reports upload progress as a document count and a size.
 */
namespace DiscoveryPortal.Jobs.Ixvaro.DataDestination;

public delegate  void UploadProgressDelegate(int newUploadCount, long newUploadSize);
