using System;
using System.Linq;

namespace IXVARO.Eda.SavedSearches
{
  /// <summary>
  ///   Returns types of filters and a break down of choices per filter and a list of searches involved.
  /// </summary>
  public class SearchFilterTypeBreakdown
  {
    /// <summary>
    /// This is the category that all entries in SearchFilterBreakdownDetails belong to.
    /// </summary>
    public IXVARO.Eda.Data.SavedSearchFilterBreakdownTypes BreakdownFilterType { get; set; }

    /// <summary>
    ///   Allow only one selection among this filter type to be in any one search. For example,
    ///   allow only one scheme to be included per search, or only one person to be included among
    ///   people and email addressees.
    /// </summary>
    public bool OnlyOneSelectionPerSearch { get; set; }

    /// <summary>
    ///   Number of the specific filters for this candidate type. If only one candidate among
    ///   a collection of candidates can be in a filter, the candidate choices doesn't count, it's
    ///   one choice for any number of candidates attached to a search.
    /// </summary>
    public int AvailableFiltersCount { get; set; }

    /// <summary>
    ///   The search identifiers that have this filter type available.
    /// </summary>
    public int[] SearchIDs { get; set; }

    /// <summary>
    ///   The number of searches that need to have a filter type marked in it. If only one choice
    ///   to be included can come out of this filter type, this value is the same as the number
    ///   of searches. Otherwise, it's the number of searches multiplied by the number of available filters.
    /// </summary>
    public int TotalChoicesCount =>
      OnlyOneSelectionPerSearch ? SearchIDs.Length : SearchIDs.Length * AvailableFiltersCount;

    /// <summary>
    ///   This is the cumulative total of included choices in each non-deleted filter, added up.
    /// </summary>
    public int TotalChoicesIncludedCount
    {
      // Filters whose object was deleted are left out of this total. Their searches still list
      // them, but they no longer count as choices.
      get
      {
        // An empty array short-circuits to zero. Sum over an empty sequence would also give zero,
        // so the result is the same either way.
        if (SearchFilterBreakdownDetails.Length == 0) return 0;

        // The result can be compared with TotalChoicesCount. For example, 3 searches and 4 filters
        // with multiple selections give 12 possible choices. If 5 of them are included across the
        // non-deleted filters, the value is 5 of 12.
        return SearchFilterBreakdownDetails
          .Where(sfb => !sfb.FilterDeleted)
          .Sum(sfb => sfb.ChoicesIncludedCount);
      }
    }

    /// <summary>
    ///   This is the cumulative total of excluded choices in each non-deleted filter, added up.
    /// </summary>
    public int TotalChoicesExcludedCount
    {
      // The same rule as the included total, applied to exclusions. Deleted filters contribute
      // nothing.
      get
      {
        if (SearchFilterBreakdownDetails.Length == 0) return 0;

        // Included and excluded choices are counted separately. A search can show up in one
        // filter's included list and another filter's excluded list.
        return SearchFilterBreakdownDetails
          .Where(sfb => !sfb.FilterDeleted)
          .Sum(sfb => sfb.ChoicesExcludedCount);
      }
    }

    /// <summary>
    ///   Returns the filter with associations to the searches it's included and excluded in.
    ///   If there aren't any filters to return, the array will be empty.
    /// </summary>
    public SearchFilterBreakdownDetail[] SearchFilterBreakdownDetails { get; set; }
  }

  /// <summary>
  ///   Describes a filter that may or may not have been applied to one or more searches.
  ///   Contains a collection of the searches this filter has been applied to, split into all
  ///   the ones that filter has been included in as a selected term and those which the filter
  ///   was applied as an exclusionary term.
  /// </summary>
  public class SearchFilterBreakdownDetail
  {
    /// <summary>
    ///   The type of the filter. Each filter should really have it's own schema to keep
    ///   the various IDs and their foreign keys pointing to the correct object. However,
    ///   this class only carries some of the information, and the processor that created
    ///   the filter should implicitly know what it was dealing with and behave accordingly.
    /// </summary>
    public IXVARO.EdaData.SavedSearchFilterType FilterType { get; set; }

    /// <summary>
    ///   ID of the filter. How this gets interpreted depends on the filter type.
    /// </summary>
    public int ID { get; set; }

    /// <summary>
    ///   Name of the filter, e.g. schemes, custodian name, custom field's display name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    ///   If the associated object was deleted, for example, a scheme, this flag will be set.
    ///   The user should not be able to pull up filters that require it, but searches that
    ///   were created with this will still show up in list, but that selection can't be changed.
    /// </summary>
    public bool FilterDeleted { get; set; }

    /// <summary>
    ///   Number of choices available for this filter. Compared against <see cref="ChoicesIncludedCount" />
    ///   and <see cref="ChoicesExcludedCount" /> to decide whether a tri-state checkbox is needed.
    /// </summary>
    public int ChoicesCount { get; set; }

    /// <summary>
    ///   How many searches have this filter included.
    /// </summary>
    public int ChoicesIncludedCount => SearchesWithFilterIncluded.Count();

    /// <summary>
    ///   Indicates whether this gets a tri-state checkbox. In the case there is exactly one selection available
    ///   there's no need for anything but a normal checkbox.
    /// </summary>
    public bool RequiresIncludedTristate => ChoicesIncludedCount > 0 && ChoicesCount > 0 && ChoicesIncludedCount < ChoicesCount;

    /// <summary>
    ///   The list of selected search IDs and their displayable names.
    /// </summary>
    public SearchFilterSearchDetail[] SearchesWithFilterIncluded { get; set; }

    /// <summary>
    ///   How many choices are excluded.
    /// </summary>
    public int ChoicesExcludedCount => SearchesWithFilterExcluded.Count();

    /// <summary>
    ///   Indicates whether this gets a tri-state checkbox. In the case there is exactly one selection available
    ///   there's no need for anything but a normal checkbox.
    /// </summary>
    public bool RequiresExcludedTristate => ChoicesExcludedCount > 0 && ChoicesCount > 0 && ChoicesExcludedCount < ChoicesCount;

    /// <summary>
    ///   The list of excluded search IDs and their displayable names.
    /// </summary>
    public SearchFilterSearchDetail[] SearchesWithFilterExcluded { get; set; }
  }

  /// <summary>
  ///   Identifier and name of search as it appears in the list of saved searches.
  /// </summary>
  public class SearchFilterSearchDetail
  {
    /// <summary>
    ///   Identifier of search.
    /// </summary>
    public int ID { get; set; }

    /// <summary>
    ///   Name of search, for display.
    /// </summary>
    public string DisplayName { get; set; }
  }
}
