/*
 * Requests the upload of a directory and carries its own upload directory options.
 */
namespace CallaRo.Core.Transfer.Job
{
    using System;

    using CallaRo.Interfaces.Options;
    using CallaRo.Interfaces.Paths;

    /// <summary>
    /// Direction is always Upload, and callers cannot pass another one.
    /// </summary>
    internal record UploadDirectoryJobRequest(
        Guid TransferJobId,
        PathBase Source,
        PathBase Destination,
        UploadDirectoryOptions TransferOptions)
        : TransferSingleItemRequest(TransferJobId, Source, Destination, TransferDirection.Upload);
}
