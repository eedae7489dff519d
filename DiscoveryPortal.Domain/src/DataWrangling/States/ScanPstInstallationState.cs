/*
 * Pairs the scan tool's installation status with descriptive text.
 */
namespace DiscoveryPortal.Domain.DataWrangling.States
{
    public sealed record ScanPstInstallationState(ScanPstInstallationStatus Status, string StatusText);
}
