namespace IXVARO.EdaData;

/// <summary>
/// An enum with no members, so its default 0 has no name.
/// </summary>
public enum UserAuditAction
{
}
