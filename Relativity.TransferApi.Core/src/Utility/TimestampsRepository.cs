/*
 * Records a UTC start and end time from the injected ITimeProvider. Each Register call overwrites
 * the earlier value. A time never registered stays at default(DateTime), and nothing makes start
 * come before end.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Utility;

namespace Relativity.TransferApi.Core.Utility
{
    internal class TimestampsRepository : ITimestampsRepository
    {
        private readonly ITimeProvider _timeProvider;

        public TimestampsRepository(ITimeProvider timeProvider)
        {
            _timeProvider = timeProvider;
        }

        public void RegisterStartTime()
        {
            StartTime = _timeProvider.UtcNow;
        }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }

        public void RegisterEndTime()
        {
            EndTime = _timeProvider.UtcNow;
        }
    }
}
