/*
 * Init-only row linking a member id to a configuration version, with a sort position and its own
 * Id.
 */
namespace IXVARO.EdaData.Emails;

using System.Diagnostics;

[DebuggerDisplay("{Id} MemberID: {MemberId} v.{VersionNumber}")]
public sealed class EmailHashConfigurationHistory
{
    #region Properties

    public int Id { get; init; }

    public int MemberId { get; init; }

    public int SortOrder { get; init; }

    public int VersionNumber { get; init; }
    #endregion Properties
}
