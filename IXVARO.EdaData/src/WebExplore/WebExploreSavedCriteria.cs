/*
 * A user's named saved search, holding the search term, start and end dates kept as strings,
 * whether undated items are included, the selected criteria as JSON text, and when it was last
 * saved.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.WebExplore;

[DebuggerDisplay("{Id} {Name, nq}")]
public sealed class WebExploreSavedCriteria
{
    public string   EndDate                 { get; init; }
    public int      Id                      { get; init; }
    public bool     IncludeItemsWithoutDates { get; init; }
    public DateTime LastSaved               { get; init; }
    public string   Name                    { get; init; }
    public string   SearchTerm              { get; init; }
    public string   SelectedCriteriaJSON    { get; init; }
    public string   StartDate               { get; init; }
    public Guid     UserId                  { get; init; }
}
