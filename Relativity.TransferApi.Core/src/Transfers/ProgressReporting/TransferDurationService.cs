/*
 * Computes elapsed time between two timestamps, returning zero and logging a warning when the
 * start time is missing or the end comes before the start. For example, a start of 10:00:00 and an
 * end of 10:00:05 give five seconds.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Logging;
using Serilog;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
    internal class TransferDurationService : ITransferDurationService
    {
        private readonly ILogger _logger;

        public TransferDurationService(ILogger logger)
        {
            _logger = logger;
        }

        public TimeSpan CalculateElapsed(DateTime? startTime, DateTime? endTime)
        {
            DateTime end = endTime ?? default;
            DateTime start = startTime ?? default;

            // A missing start time becomes default(DateTime) and is caught here before the end
            // time is checked.
            if (start == default)
            {
                LogIssue("StartTime", start, end);
                return TimeSpan.Zero;
            }

            // When endTime is null the default end sorts before start, so it is caught
            // here.
            if (end < start)
            {
                LogIssue("EndTime", start, end);
                return TimeSpan.Zero;
            }

            return end - start;
        }

        private void LogIssue(string originator, DateTime from, DateTime to)
        {
            _logger.ForContext(LoggerProperty.StartTime, from)
                .ForContext(LoggerProperty.EndTime, to)
                .Warning(originator + " timestamp is invalid. Correct elapsed cannot be calculated.");
        }
    }
}
