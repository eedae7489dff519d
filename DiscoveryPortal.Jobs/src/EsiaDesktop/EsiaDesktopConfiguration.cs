/*
 * Binds the ESIA desktop project-upload configuration to native file groups.
 */
namespace DiscoveryPortal.Jobs.EsiaDesktop;

public sealed record EsiaDesktopConfiguration : Configuration.EsiaDesktopProjectUploadConfiguration<Domain.Native.FileGroup>;
