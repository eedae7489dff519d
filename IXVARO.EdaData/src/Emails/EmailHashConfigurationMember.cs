/*
 * Pairs a hash member id with its position in an ordering.
 */
namespace IXVARO.EdaData.Emails;

using System.Diagnostics;

[DebuggerDisplay("{MemberId} SortOrder:{SortOrder}")]
public sealed class EmailHashConfigurationMember
{
    #region Properties

    public int MemberId { get; init; }

    public int SortOrder { get; init; }
    #endregion Properties
}
