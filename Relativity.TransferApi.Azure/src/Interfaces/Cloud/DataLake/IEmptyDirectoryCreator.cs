/*
 * Asynchronously creates the empty directory described by a read-only transfer reference.
 */
using System.Threading;
using System.Threading.Tasks;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake
{
    internal interface IEmptyDirectoryCreator
    {
        Task CreateAsync(IReadOnlyReference transferReference, CancellationToken token);
    }
}
