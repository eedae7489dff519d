/*
 * Defines init-only settings records for uploading native groups of type T into a project, layered
 * on the base upload configuration. They cover the client, the project, the container, the
 * document type and count, numbering and import settings, and the Slack channels and users chosen.
 * EsiaProject holds the target project's identity.
 */
using System.Collections.Generic;
using DiscoveryPortal.Domain.Native;

namespace DiscoveryPortal.Jobs.EsiaDesktop.Configuration
{
    public abstract record EsiaDesktopProjectUploadConfiguration<T> : EsiaDesktopUploadConfiguration<T>, IEsiaDesktopProjectUploadConfiguration
        where T : NativeGroup
    {
        public string UploadName { get; init; }
        public DocumentType DocumentType { get; init; }
        public string DocumentTypeInTextFormat { get; init; }
        public string ClientName { get; init; }
        public int ClientId { get; init; }
        public EsiaProject Project { get; init; }
        public string ContainerName { get; init; }
        public int ContainerId { get; init; }
        public int DocumentCount { get; init; }
        public ControlNumberSettings ControlNumberSettings { get; init; }
        public ImportSettings ImportSettings { get; init; }
        public IReadOnlyCollection<string> SelectedSlackChannels { get; init; }
        public IReadOnlyCollection<SlackUser> SelectedSlackUsers { get; init; }
    }

    public sealed record EsiaProject
    {
        /// <summary>
        /// Id starts at -1 when an initializer leaves it unset, so such a record carries -1 rather
        /// than 0.
        /// </summary>
        public int Id { get; init; } = -1;
        public string Name { get; init; }
        public string Code { get; init; }
        public string Description { get; init; }
    }
}
