using DiscoveryPortal.Domain.Configuration;

namespace DiscoveryPortal.Domain.Review;

/// <summary>
/// Marker interface that binds ISettingsReader to ReviewConnectionSettings, so it can be requested
/// as its own type.
/// </summary>
public interface IReviewConnectionSettingsReader : ISettingsReader<ReviewConnectionSettings>
{
}
