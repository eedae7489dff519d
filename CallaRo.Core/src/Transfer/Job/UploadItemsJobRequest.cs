/*
 * Requests the upload of items that are streamed asynchronously, with list options.
 */
namespace CallaRo.Core.Transfer.Job
{
    using System;
    using System.Collections.Generic;

    using CallaRo.Interfaces.Options;
    using CallaRo.Interfaces.Paths;

    /// <summary>
    /// Passes the job id, item stream and root destination to the base request, with the direction
    /// fixed to Upload.
    /// </summary>
    internal record UploadItemsJobRequest(Guid TransferJobId, IAsyncEnumerable<TransferEntity> Sources, PathBase RootDestination, UploadListOfItemsOptions Options) : TransferItemsRequest(TransferJobId, Sources, RootDestination, TransferDirection.Upload);
}
