/*
 * Immutable result record holding counts of files and bytes transferred plus a status string.
 */
namespace CallaRo.Core.Backend.DTO
{
    internal record TransferResultDto
    {
        public long TotalFilesTransferred { get; init; }

        public long BytesTransferred { get; init; }

        public string Status { get; init; }
    }
}
