namespace DiscoveryPortal.Domain.Configuration;

/// <summary>
/// Marker for a settings type that an <see cref="ISettingsReader{T}"/> reads.
/// </summary>
public interface IApplicationSettings
{
}
