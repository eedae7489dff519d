/*
 * Resolves, asynchronously, the storage location Uri for a transfer job by its id.
 */
using System;
using System.Threading.Tasks;

namespace CallaRo.Azure.Transfer;

internal interface IStoragePathProvider
{
    Task<Uri> GetStoragePathAsync(Guid transferJobId);
}
