using IXVARO.EdaData.Management;
using IXVARO.EdaRepository.Management;
using System;
using System.Collections.Generic;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// Model for the service client log data and operations.
    /// </summary>
    internal sealed class EdaServiceClientLogModel : IEdaServiceClientLogModel
    {
        /// <summary>
        /// The repository to use for service log operations.
        /// </summary>
        private readonly IEdaServiceClientLogRepository ServiceClientLogRepo;

        /// <summary>
        /// Creates a new service client log model.
        /// </summary>
        /// <param name="edaServiceClientLogRepository">The service client log repository to use for operations.</param>
        internal EdaServiceClientLogModel(IEdaServiceClientLogRepository edaServiceClientLogRepository)
        {
            // Stored without a null check; a null repository fails on the first log call.
            ServiceClientLogRepo = edaServiceClientLogRepository;
        }

        /// <inheritdoc />
        public void AddServiceClientLogEntries(IEnumerable<EdaServiceClientLog> entries)
        {
            ServiceClientLogRepo.AddServiceClientLogEntries(entries);
        }

        /// <inheritdoc />
        public void AddServiceClientLogEntry(EdaServiceClientLog entry)
        {
            // A single entry is wrapped in a one-element array so both add methods share one
            // repository path.
            ServiceClientLogRepo.AddServiceClientLogEntries(new EdaServiceClientLog[] { entry });
        }

        /// <inheritdoc />
        public (int total, Func<int, int, ICollection<EdaServiceClientLog>> pager) GetLogEntriesQuery(DateTime? startTime,
            DateTime? endTime, IEnumerable<string>? eventTypes, IEnumerable<string>? serviceClients)
        {
            // Returns the total count together with a paging delegate taking two ints; the query
            // runs only when the delegate is invoked, and null filters are passed through
            // unchanged.
            return ServiceClientLogRepo.GetLogEntriesQuery(startTime, endTime, eventTypes, serviceClients);
        }

        /// <inheritdoc />
        public int TruncateServiceLog(int days)
        {
            // The returned number comes straight from the repository; what it counts and how days
            // are measured is decided there.
            return ServiceClientLogRepo.TruncateServiceLog(days);
        }
    }
}
