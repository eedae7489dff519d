/*
 * Chooses between a local and a custom configuration.
 */
namespace DiscoveryPortal.Ixvaro
{
    public enum IxvaroConfigurationMode
    {
        LocalConfiguration,
        CustomConfiguration
    }
}
