/*
 * Reads source documents and raises events as downloads progress and complete.
 */
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Relativity.Source;

internal interface IRelativityOneReader: IDataReader<RelativitySourceDocument>
{
    event DownloadCompleteDelegate DownloadComplete;

    event DownloadProgressDelegate DownloadProgress;
}
