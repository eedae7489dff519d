/*
 * Groups the repositories for the management database behind one object, all built with the
 * QueryExecutor passed to the constructor. Most properties create their repository on first read
 * and keep it in a field, so later reads return the same object. EmailHashConfiguration and
 * GlobalAudit instead build a new repository on every read.
 */
using VELMELIA.GenUtils.Sql;

using IXVARO.EdaRepository.Management;

namespace IXVARO.EdaRepository {
    internal sealed class EdaManagementRepository : IEdaManagementRepository {
        /// <summary>
        /// In this code it is supplied by EdaDatabaseRepositoryProvider.GetManagementRepository, so
        /// each management repository obtained from one provider shares that provider's executor.
        /// </summary>
        readonly QueryExecutor Qex;
        IEdaCaseBlacklistRepository blacklistRepository;
        IEdaAgentRepository edaAgentsRepository;
        IEdaCaseListingRepository edaCaseListingRepository;
        IEdaClientsRepository edaClientsRepository;
        IEdaDefaultFileTypeFilterRepository edaDefaultFileTypeFilterRepository;
        IEdaExploreRecentActivityRepository edaExploreRecentActivityRepository;
        IEdaServiceClientLogRepository edaServiceClientLogRepository;
        IEdaServiceClientsRepository edaServiceClientsRepository;
        IEdaSharedPropertiesRepository edaSharedPropertiesRepository;
        IEdaUserAuditRepository edaUserAuditRepository;
        IEmailNotificationRepository emailNotificationRepository;

        internal EdaManagementRepository(QueryExecutor qex) {
            Qex = qex;
        }

        /// <summary>
        /// Lazy pattern used by every cached property here: ?? returns the stored field, or creates
        /// the repository with Qex, stores it and returns it.
        /// </summary>
        public IEdaCaseBlacklistRepository Blacklists {
            get {
                return blacklistRepository ?? (blacklistRepository = new EdaCaseBlacklistRepository(Qex));
            }
        }

        public IEdaCaseListingRepository CaseListings {
            get {
                return edaCaseListingRepository ?? (edaCaseListingRepository = new EdaCaseListingRepository(Qex));
            }
        }

        public IEdaAgentRepository EdaAgents {
            get {
                return edaAgentsRepository ?? (edaAgentsRepository = new EdaAgentRepository(Qex));
            }
        }

        public IEdaClientsRepository EdaClients {
            get {
                return edaClientsRepository ?? (edaClientsRepository = new EdaClientsRepository(Qex));
            }
        }

        public IEdaDefaultFileTypeFilterRepository EdaDefaultFileTypeFilters {
            get {
                return edaDefaultFileTypeFilterRepository ?? (edaDefaultFileTypeFilterRepository = new EdaDefaultFileTypeFilterRepository(Qex));
            }
        }

        public IEdaExploreRecentActivityRepository EdaExploreRecentActivities {
            get {
                return edaExploreRecentActivityRepository ?? (edaExploreRecentActivityRepository = new EdaExploreRecentActivityRepository(Qex));
            }
        }

        public IEdaUserAuditRepository EdaUserAudits {
            get {
                return edaUserAuditRepository ?? (edaUserAuditRepository = new EdaUserAuditRepository(Qex));
            }
        }

        /// <summary>
        /// Not cached: each read constructs a new GlobalEmailHashConfigurationRepository, so two
        /// reads give two different objects and any state held by one is not seen through the
        /// other.
        /// </summary>
        public IGlobalEmailHashConfigurationRepository EmailHashConfiguration {
            get {
                return new GlobalEmailHashConfigurationRepository(Qex);
            }
        }

        public IEmailNotificationRepository EmailNotifications {
            get {
                return emailNotificationRepository ?? (emailNotificationRepository = new EmailNotificationRepository(Qex));
            }
        }

        /// <summary>
        /// Also uncached, like EmailHashConfiguration; a caller that needs the same object twice
        /// must keep the reference itself.
        /// </summary>
        public IGlobalAuditRepository GlobalAudit {
            get {
                return new GlobalAuditRepository(Qex);
            }
        }

        /// <summary>
        /// Same repository type that EdaDatabaseRepositoryProvider.GetEdaSharedProperties builds
        /// from a caller's executor; here it is cached and uses this instance's Qex.
        /// </summary>
        public IEdaSharedPropertiesRepository Properties {
            get {
                return edaSharedPropertiesRepository ?? (edaSharedPropertiesRepository = new EdaSharedPropertiesRepository(Qex));
            }
        }

        public IEdaServiceClientLogRepository ServiceClientLog {
            get {
                return edaServiceClientLogRepository ?? (edaServiceClientLogRepository = new EdaServiceClientLogRepository(Qex));
            }
        }

        public IEdaServiceClientsRepository ServiceClients {
            get {
                return edaServiceClientsRepository ?? (edaServiceClientsRepository = new EdaServiceClientsRepository(Qex));
            }
        }
    }
}
