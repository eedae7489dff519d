using System;

namespace DiscoveryPortal.Jobs.EsiaDesktop.Configuration
{
    /// <summary>
    /// Represents a data structure that contains data that enables/disables specialized options when processing jobs.
    /// </summary>
    public sealed record ProcessingOptions
    {
        /// <summary>Gets a value indicating whether contacts are harvested from messages.</summary>
        /// <value><c>true</c> if contacts are harvested from messages; otherwise, <c>false</c>.</value>
        public bool HarvestContactsFromMessages { get; init; }

        /// <summary>Gets the message date filter start date.</summary>
        /// <value>The date filter start date.</value>
        public DateTime DateFilterStartDate { get; init; }

        /// <summary>Gets the message date filter end date.</summary>
        /// <value>The date filter end date.</value>
        public DateTime DateFilterEndDate { get; init; }
    }
}
