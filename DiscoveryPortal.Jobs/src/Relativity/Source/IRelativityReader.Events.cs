/*
 * Declares the download completion and progress events of the partial reader interface over source
 * documents.
 */
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Relativity.Source;

internal partial interface IRelativityReader: IDataReader<RelativitySourceDocument>
{
    event DownloadCompleteDelegate DownloadComplete;

    event DownloadProgressDelegate DownloadProgress;
}
