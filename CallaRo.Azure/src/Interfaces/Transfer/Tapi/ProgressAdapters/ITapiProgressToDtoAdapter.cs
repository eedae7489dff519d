/*
 * Converts Tapi transfer statistics into JobStatisticsDto, and an element state plus a
 * caller-chosen JobItemsStatus into JobItemDto.
 */
using CallaRo.Core.Backend.DTO;
using CallaRo.Core.Transfer.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;

namespace CallaRo.Azure.Interfaces.Transfer.Tapi.ProgressAdapters
{
    internal interface ITapiProgressToDtoAdapter
    {
        JobStatisticsDto AdaptTapiStatistics(TransferStatistics tapiStatistics);

        JobItemDto AdaptTapiTransferElement(TransferElementState elementState, JobItemsStatus status);
    }
}
