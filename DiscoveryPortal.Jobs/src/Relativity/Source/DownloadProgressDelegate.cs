/*
 * Reports download progress with the new download count.
 */
namespace DiscoveryPortal.Jobs.Relativity.Source;

 public delegate void DownloadProgressDelegate(int newDownloadCount);
