/*
 * Immutable record of a user's recent viewer activity on a resource within a case, with its
 * creation and update times.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.WebExplore;

[DebuggerDisplay("{Id}")]
public sealed class ContentViewerRecentActivity
{
    public string      CaseUuid    { get; init; }
    public DateTime    CreatedDate { get; init; }
    public int         Id          { get; init; }
    public int         ResourceId  { get; init; }
    public DateTime    UpdatedDate { get; init; }
    public Guid        UserId      { get; init; }
}
