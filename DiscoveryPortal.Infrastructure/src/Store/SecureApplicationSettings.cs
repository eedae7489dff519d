/*
 * Keys in the secureAppSettings collection, named after an Application value or a free string.
 * Because they implement ISecureDataStoreKey, SecureDataStore encrypts their values.
 */
namespace DiscoveryPortal.Infrastructure.Store;

internal sealed class SecureApplicationSettings : GenericKey, ISecureDataStoreKey {
	public enum Application {
		ExploreManagement,
		RelativityLogin,
		ReviewLogin,
		EsiaLogin,
		IxvaroManagement,
	}

	/// <summary>
	/// For example, RelativityLogin becomes key "RelativityLogin" in collection
	/// "secureAppSettings".
	/// </summary>
	public SecureApplicationSettings(Application application) : base("secureAppSettings", application.ToString()) {
	}

	public SecureApplicationSettings(string key) : base("secureAppSettings", key) {
	}
}
