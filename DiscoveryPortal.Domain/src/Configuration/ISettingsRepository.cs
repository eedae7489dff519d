/*
 * A key-based store of reference-type values; Update applies a function that maps the stored value
 * to its replacement.
 */
namespace DiscoveryPortal.Domain.Configuration;

public interface ISettingsRepository
{
    T Get<T>(string key) where T : class;

    void Set<T>(string key, T value) where T : class;

    void Update<T>(string key, Func<T, T> updater) where T : class;

    void DeleteKey(string key);
}
