/*
 * A member and its sort position within a given configuration, with its own row Id, but no version
 * number.
 */
namespace IXVARO.EdaData.Emails;

using System.Diagnostics;

[DebuggerDisplay("{Id} MemberID:{MemberId} ConfigId:{ConfigurationId}")]
public sealed class EmailHashConfigurationMemberMgmt
{
    #region Properties

    public int ConfigurationId { get; init; }

    public int Id { get; init; }

    public int MemberId { get; init; }

    public int SortOrder { get; init; }
    #endregion Properties
}
