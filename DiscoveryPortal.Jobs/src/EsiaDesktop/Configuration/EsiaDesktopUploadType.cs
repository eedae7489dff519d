/*
 * Names the source of a desktop upload; FileSystem is its only member.
 */
namespace DiscoveryPortal.Jobs.EsiaDesktop.Configuration;

public enum EsiaDesktopUploadType
{
    FileSystem
}
