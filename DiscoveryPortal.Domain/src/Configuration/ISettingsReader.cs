/*
 * Reads one settings object of type T; covariance lets readers of derived types stand in.
 */
namespace DiscoveryPortal.Domain.Configuration;

public interface ISettingsReader<out T> where T : IApplicationSettings
{
    T Read();
}
