namespace IXVARO.IxvaroInterop.Repositories;

/// <summary>
/// Time zone lookups of a case; TimeZoneRepository does them through static members.
/// </summary>
public interface ITimeZoneRepository
{
}
