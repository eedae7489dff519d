/*
 * A contract for writing one string value under a string configuration key.
 */
namespace DiscoveryPortal.Domain.Configuration;

public interface IConfigSettings
{
    void SetKey(string key, string value);
}
