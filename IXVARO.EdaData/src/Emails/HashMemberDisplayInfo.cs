/*
 * Display data for a hash member, plus two comparers that sort lists of them, one by SortOrder and
 * one by DisplayName.
 */
namespace IXVARO.EdaData.Emails;

using System.Collections.Generic;
using System.Diagnostics;

[DebuggerDisplay("{Id} {DisplayName, nq}")]
public sealed class HashMemberDisplayInfo
{
    #region Properties

    public string DisplayName { get; init; }

    public int Id { get; init; }

    public int SortOrder { get; set; }
    #endregion Properties
}

public sealed class CompareBySortOrder : Comparer<HashMemberDisplayInfo>
{
    public override int Compare(HashMemberDisplayInfo x, HashMemberDisplayInfo y)
    {
        // A null x compares as smaller than anything, including another null. A non-null x against
        // a null y compares as larger.
        if (x == null)        { return -1; }
        if (y != null) { return x.SortOrder.CompareTo(y.SortOrder); }
        return 1;
    }
}

public sealed class CompareByDisplayName : Comparer<HashMemberDisplayInfo>
{
    public override int Compare(HashMemberDisplayInfo x, HashMemberDisplayInfo y)
    {
        if (x == null) { return -1; }
        // String.CompareTo uses the current culture, so display-name order follows culture rules
        // rather than ordinal code points.
        if (y != null) { return x.DisplayName.CompareTo(y.DisplayName); }
        return 1;
    }
}
