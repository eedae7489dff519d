/*
 * Init-only record of a user's recent activity in a case: title, type, resource id, filters held
 * as one string, and created and updated times.
 */
using System;
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{Id}, {Title, nq}")]
    public sealed class EdaExploreRecentActivity
    {
        public string CaseUuid { get; init; }
        public DateTime CreatedDate { get; init; }
        public string Filters { get; init; }
        public int Id { get; init; }
        public int ResourceId { get; init; }
        public string Title { get; init; }
        public string Type { get; init; }
        public DateTime UpdatedDate { get; init; }
        public Guid UserId { get; init; }
    }
}
