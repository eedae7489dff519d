/*
 * Install state of the PST scan tool: absent, outdated or present.
 */
namespace Data.Wrangler.API.Enums
{
    public enum ScanPstInstallationStatus
    {
        NotInstalled,
        OlderVersion,
        Installed
    }
}
