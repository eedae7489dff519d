/*
 * Enriches a Serilog logger with properties that describe a pipeline payload. These are its
 * storage path, attached through the sensitive-data helper, plus the status, elapsed time and file
 * and empty-directory counters of its transfer result. A null payload returns the logger
 * unchanged.
 */
using CallaRo.Azure.Pipelines;
using CallaRo.Core.Logging;
using Serilog;

namespace CallaRo.Azure.Utility.Extensions
{
    internal static class LoggerExtensions
    {
          public static ILogger WithPayload(this ILogger logger, PipelinePayload payload)
        {
            if (payload !=  null)
            {
                // Each ForContext call returns a new contextual logger rather than changing the
                // one passed in. Elapsed uses the general short TimeSpan format, so 65.5 seconds
                // is logged as 0:01:05.5.
                return logger
                    .WithSensitiveData(LoggerProperty.PayloadStoragePath, payload.DataLakeStoragePath?.ToString())
                    .ForContext(LoggerProperty.PayloadTransferResultStatus, payload.TransferResult?.State.Status)
                    .ForContext(LoggerProperty.PayloadTransferResultElapsed, payload.TransferResult?.Elapsed.ToString("g"))
                    .ForContext(LoggerProperty.PayloadTransferResultTotalBytes, payload.TransferResult?.TotalBytes)
                    .ForContext(LoggerProperty.PayloadTransferResultTotalFilesTransferred, payload.TransferResult?.TotalFilesTransferred)
                    .ForContext(LoggerProperty.PayloadTransferResultTotalFilesFailed, payload.TransferResult?.TotalFilesFailed)
                    .ForContext(LoggerProperty.PayloadTransferResultTotalFilesSkipped, payload.TransferResult?.TotalFilesSkipped)
                    .ForContext(LoggerProperty.PayloadTransferResultTotalEmptyDirectoriesTransferred, payload.TransferResult?.TotalEmptyDirectoriesTransferred)
                    .ForContext(LoggerProperty.PayloadTransferResultTotalEmptyDirectoriesFailed, payload.TransferResult?.TotalEmptyDirectoriesFailed)
                    .ForContext(LoggerProperty.PayloadTransferResultTotalEmptyDirectoriesSkipped, payload.TransferResult?.TotalEmptyDirectoriesSkipped);
            }

            return logger;
        }
    }    
}
