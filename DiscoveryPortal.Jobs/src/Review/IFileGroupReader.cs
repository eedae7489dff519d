using DiscoveryPortal.Domain.Native;
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Review
{
    /// <summary>
    /// A data reader that yields the file groups an upload job packages; the upload pipeline reads
    /// from several of these at once.
    /// </summary>
    internal interface IFileGroupReader : IDataReader<FileGroup>
    {
    }
}
