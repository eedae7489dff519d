/*
 * Names one versioned hash configuration and carries its member hash. Only ConfigurationName can
 * be changed after creation.
 */
namespace IXVARO.EdaData.Emails;

using System.Diagnostics;

[DebuggerDisplay("{Id} ConfigName:{ConfigurationName} v.{VersionNumber}")]
public sealed class EmailHashConfiguration
{
    #region Properties

    public string ConfigurationMemberHash { get; init; }

    public string ConfigurationName { get; set; }

    public int Id { get; init; }

    public int VersionNumber { get; init; }
    #endregion Properties
}
