/*
 * Describes the environment an IEdaCase points back to: its database connector, management store,
 * shared properties, and a model for each environment-wide area such as case listings, agents,
 * clients and email notifications. It also records global audit entries and exposes the global
 * email hash configuration.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.Eda.Management;
using IXVARO.Eda.Models.Management;

namespace IXVARO.Eda.Models
{
    public interface IEdaEnvironment
    {
        DbConnector UnderlyingDbConn { get; }

        ManagementStore MgmtStore { get; }
        
        EdaSharedProperties SharedProperties { get; }

        // model
        IManagementModel Management { get; }

        IEdaCaseListingModel CaseListings { get; }

        IEdaAgentModel EdaAgents { get; }

        IEdaCaseBlacklistModel EdaCaseBlacklists { get; }

        IEdaClientsModel EdaClients { get; }

        IEdaDefaultFileTypeFilterModel EdaDefaultFileTypeFilters { get; }

        IEdaExploreRecentActivityModel EdaExploreRecentActivities { get; }

        IEdaServiceClientLogModel ServiceClientLog { get; }

        IEdaServiceClientsModel ServiceClients { get; }

        IEmailNotificationModel EmailNotifications { get; }

        IEdaUserAuditModel EdaUserAudits { get; }

        /// <summary>
        /// additionalData defaults to null, so callers may omit it; the affected item is identified
        /// by both an id and a description.
        /// </summary>
        void AddAuditRecord(IXVARO.EdaData.Audit.GlobalAuditActions action, string type, int affectedId, string affectedDescription, string additionalData = null);

        IGlobalEmailHashConfigurationModel GlobalEmailHashConfiguration { get; }
    }
}
