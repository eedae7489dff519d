using DiscoveryPortal.Domain.Configuration;

namespace DiscoveryPortal.Domain.Review;

/// <summary>
/// Marker interface that binds ISettingsReader to ReviewUploadSettings, so it can be requested as
/// its own type.
/// </summary>
public interface IReviewUploadSettingsReader : ISettingsReader<ReviewUploadSettings>
{
}
