/*
 * Converts a transfer-library TransferResult into this program's TransferJobResult.
 */
using CallaRo.Interfaces.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;

namespace CallaRo.Azure.Interfaces
{
    internal interface ITapiTransferResultAdapter
    {
        TransferJobResult Adapt(TransferResult tapiResult);
    }
}
