/*
 * Extends the upload settings with the project, client, container, document type, counts, control
 * numbering and import settings for one project upload.
 */
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Jobs.EsiaDesktop.Configuration;

public interface IEsiaDesktopProjectUploadConfiguration: IEsiaDesktopUploadConfiguration
{
    /// <summary>
    /// Get-only, while every other member here is init-settable.
    /// </summary>
    string UploadName { get; }
    /// <summary>
    /// DocumentTypeInTextFormat on the next line is a separate value, so nothing here keeps the two
    /// in step.
    /// </summary>
    DocumentType DocumentType { get; init; }
    string DocumentTypeInTextFormat { get; init; }
    string ClientName { get; init; }
    int ClientId { get; init; }
    EsiaProject Project { get; init; }
    string ContainerName { get; init; }
    int ContainerId { get; init; }
    int DocumentCount { get; init; }
    ControlNumberSettings ControlNumberSettings { get; init; }

    ImportSettings ImportSettings { get; init; }
}
