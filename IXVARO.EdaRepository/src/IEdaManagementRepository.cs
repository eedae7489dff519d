namespace IXVARO.EdaRepository;

using IXVARO.EdaRepository.Management;

/// <summary>
/// Management database repository interface.
/// </summary>
public interface IEdaManagementRepository
{
    /// <summary>
    /// Gets the case blacklists.
    /// </summary>
    /// <value>
    /// The case blacklists.
    /// </value>
    IEdaCaseBlacklistRepository Blacklists { get; }

    /// <summary>
    /// Gets the case listings.
    /// </summary>
    /// <value>
    /// The case listings.
    /// </value>
    IEdaCaseListingRepository CaseListings { get; }

    /// <summary>
    /// Gets the agents.
    /// </summary>
    /// <value>
    /// The agents.
    /// </value>
    IEdaAgentRepository EdaAgents { get; }

    /// <summary>
    /// Gets the clients.
    /// </summary>
    /// <value>
    /// The clients.
    /// </value>
    IEdaClientsRepository EdaClients { get; }

    /// <summary>
    /// Gets the default file type filters.
    /// </summary>
    /// <value>
    /// The default file type filters.
    /// </value>
    IEdaDefaultFileTypeFilterRepository EdaDefaultFileTypeFilters { get; }

    /// <summary>
    /// Gets the explore recent activities.
    /// </summary>
    /// <value>
    /// The explore recent activities.
    /// </value>
    IEdaExploreRecentActivityRepository EdaExploreRecentActivities { get; }

    /// <summary>
    /// Gets the user audits.
    /// </summary>
    /// <value>
    /// The user audits.
    /// </value>
    IEdaUserAuditRepository EdaUserAudits { get; }

    /// <summary>
    /// Gets the global email hash configuration repository.
    /// </summary>
    /// <value>
    /// The global email hash configuration repository.
    /// </value>
    IGlobalEmailHashConfigurationRepository EmailHashConfiguration { get; }

    /// <summary>
    /// Gets the email notifications repository.
    /// </summary>
    /// <value>
    /// The email notifications repository.
    /// </value>
    IEmailNotificationRepository EmailNotifications { get; }

    /// <summary>
    /// Gets the global audit repository.
    /// </summary>
    /// <value>
    /// The global audit repository.
    /// </value>
    IGlobalAuditRepository GlobalAudit { get; }

    /// <summary>
    /// Gets the shared properties repository.
    /// </summary>
    /// <value>
    /// The shared properties repository.
    /// </value>
    IEdaSharedPropertiesRepository Properties { get; }

    /// <summary>
    /// Gets the service client log repository.
    /// </summary>
    /// <value>
    /// The service client log repository.
    /// </value>
    IEdaServiceClientLogRepository ServiceClientLog { get; }

    /// <summary>
    /// Gets the service clients repository.
    /// </summary>
    /// <value>
    /// The service clients repository.
    /// </value>
    IEdaServiceClientsRepository ServiceClients { get; }
}
