/*
 * Same shape as the history row plus a ConfigurationId, which ties each member, sort position and
 * version to a specific configuration.
 */
namespace IXVARO.EdaData.Emails;

using System.Diagnostics;

[DebuggerDisplay("{Id} MemberID:{MemberId} ConfigId:{ConfigurationId}")]
public sealed class EmailHashConfigurationHistoryMgmt
{
    #region Properties

    public int ConfigurationId { get; init; }

    public int Id { get; init; }

    public int MemberId { get; init; }

    public int SortOrder { get; init; }

    public int VersionNumber { get; init; }
    #endregion Properties
}
