namespace DiscoveryPortal.Jobs.Ixvaro.DataDestination;

/// <summary>
/// Raised as each batch completes, with the running totals of documents and bytes uploaded so far.
/// </summary>
public delegate void UploadCompleteDelegate(int newUploadCount, long newUploadSize);
