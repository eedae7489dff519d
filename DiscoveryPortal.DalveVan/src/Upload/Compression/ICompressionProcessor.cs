/*
 * Processor that takes file groups and produces upload containers. It raises one event for each
 * compressed file and another when a file group's compression completes.
 */
using DiscoveryPortal.Domain.Native;
using VELMELIA.Communicator;

namespace DiscoveryPortal.DalveVan.Upload.Compression;

public interface ICompressionProcessor : IDataProcessorMany<FileGroup, UploadContainer>
{
    event FileCompressedDelegate FileCompressed;

    event FileGroupCompressionCompletedDelegate FileGroupCompressionCompleted;
}
