using System.Collections.Generic;
using System.Linq;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using IXVARO.Eda.Management;
using IXVARO.Eda.Models.Management;
using IXVARO.EdaData;
using IXVARO.EdaData.Audit;
using IXVARO.EdaData.Emails;
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository;
using IXVARO.EdaRepository.Management;

namespace IXVARO.Eda.Models
{
    /// <summary>
    /// Central access point for management data. Each model is built on first use from the
    /// management repository and then reused for the lifetime of this environment; the lazy getters
    /// are not synchronized.
    /// </summary>
    internal sealed class EdaEnvironmentImpl : IEdaEnvironment
    {
        #region Backing Fields

        private readonly IGlobalAuditRepository AuditRepository;
        private readonly IEdaCaseFactory EdaCaseFactory;
        private readonly IEdaManagementRepository ManagementRepository;
        private readonly IEdaDatabaseRepositoryProvider RepositoryProvider;

        private IEdaCaseBlacklistModel blacklistModel;
        private IEdaAgentModel edaAgemtsModel;
        private IEdaCaseListingModel edaCaseListingModel;
        private IEdaClientsModel edaClientsModel;
        private IEdaDefaultFileTypeFilterModel edaDefaultFileTypeFilterModel;
        private IEdaExploreRecentActivityModel edaExploreRecentActivityModel;
        private IEdaServiceClientLogModel edaServiceClientLogModel;
        private IEdaServiceClientsModel edaServiceClientsModel;
        private EdaSharedProperties edaSharedProperties;
        private IEdaUserAuditModel edaUserAuditModel;
        private IEmailNotificationModel emailNotificationModel;
        private IGlobalEmailHashConfigurationModel globalEmailHashConfiguration;
        private IManagementModel managementModel;

        #endregion

        #region Construction, Destruction, Setup, Configuration

        /// <summary>
        /// Order matters: the repositories must exist before RunManagementValidations, which reads
        /// CaseListings and SharedProperties through them. Construction therefore touches the
        /// database and may test a second connection.
        /// </summary>
        public EdaEnvironmentImpl(DbConnector dbConnector, IEdaCaseFactory edaCaseFactory)
        {
            EdaCaseFactory = edaCaseFactory;
            UnderlyingDbConn = dbConnector;
            MgmtStore = new ManagementStore(this);

            RepositoryProvider = new EdaDatabaseRepositoryProvider(dbConnector);
            ManagementRepository = RepositoryProvider.GetManagementRepository();

            // Audit entries go straight to the repository; there is no model layer in between.
            AuditRepository = ManagementRepository.GlobalAudit;

            // Runs on every construction, so building an environment always reorders work
            // priorities and may revalidate the hash-reference connection.
            RunManagementValidations();
        }

        #endregion

        #region: IEdaEnvironment Implementation

        public DbConnector UnderlyingDbConn { get; }

        public ManagementStore MgmtStore { get; }

        /// <summary>
        /// Created on first read and cached; later reads return the same instance, even if the
        /// repository's data has changed.
        /// </summary>
        public IEdaCaseListingModel CaseListings
        {
            get
               => edaCaseListingModel ??= new EdaCaseListingModel(this, ManagementRepository.CaseListings);
        }

        public IEdaAgentModel EdaAgents
        {
            get
                => edaAgemtsModel ??= new EdaAgentModel(ManagementRepository.EdaAgents);
        }

        public IEdaCaseBlacklistModel EdaCaseBlacklists
        {
            get
                => blacklistModel ??= new EdaCaseBlacklistModel(ManagementRepository.Blacklists);
        }

        public IEdaClientsModel EdaClients
        {
            get
                => edaClientsModel ??= new EdaClientsModel(ManagementRepository.EdaClients);
        }

        public IEdaDefaultFileTypeFilterModel EdaDefaultFileTypeFilters
        {
            get
                => edaDefaultFileTypeFilterModel ??= new EdaDefaultFileTypeFilterModel(ManagementRepository.EdaDefaultFileTypeFilters);
        }

        public IEdaExploreRecentActivityModel EdaExploreRecentActivities
        {
            get
                => edaExploreRecentActivityModel ??= new EdaExploreRecentActivityModel(ManagementRepository.EdaExploreRecentActivities);
        }

        public IEdaUserAuditModel EdaUserAudits
        {
            get
                => edaUserAuditModel ??= new EdaUserAuditModel(ManagementRepository.EdaUserAudits);
        }

        public IEmailNotificationModel EmailNotifications
        {
            get
                => emailNotificationModel ??= new EmailNotificationModel(ManagementRepository.EmailNotifications, this);
        }

        public IGlobalEmailHashConfigurationModel GlobalEmailHashConfiguration
        {
            get
                => globalEmailHashConfiguration ??= new GlobalEmailHashConfigurationModel(this, ManagementRepository.EmailHashConfiguration);
        }

        /// <summary>
        /// Unlike the other models, this one receives the whole repository provider and the case
        /// factory rather than a single repository.
        /// </summary>
        public IManagementModel Management
        {
            get
                => managementModel ??= new ManagementModel(this, RepositoryProvider, EdaCaseFactory);
        }

        public IEdaServiceClientLogModel ServiceClientLog
        {
            get
                => edaServiceClientLogModel ??= new EdaServiceClientLogModel(ManagementRepository.ServiceClientLog);
        }

        public IEdaServiceClientsModel ServiceClients
        {
            get
                => edaServiceClientsModel ??= new EdaServiceClientsModel(ManagementRepository.ServiceClients);
        }

        /// <summary>
        /// The cached instance is shared, so a Refresh or a property write through it is seen by
        /// every caller of this environment.
        /// </summary>
        public EdaSharedProperties SharedProperties
        {
            get
                => edaSharedProperties ??= new EdaSharedProperties(ManagementRepository.Properties);
        }

        public void AddAuditRecord(GlobalAuditActions action, string type, int affectedId, string affectedDescription, string additionalData = null)
            => AuditRepository.AddAuditRecord(action, type, affectedId, affectedDescription, additionalData);

        #endregion

        #region: Commands for Management DB

        /// <summary>
        /// Ensures database properties are populated within the context of the current environment object
        /// </summary>
        /// <param name="dbConnector"></param>
        internal static void InitializeEdaSharedProperties(DbConnector dbConnector)
        {
            IEnumerable<EdaSharedProperty> defaultProperties;

            // Runs against the database of the given connector; this is static and does not use
            // any environment instance.
            var edaSharedRepo = EdaDatabaseRepositoryProvider.GetEdaSharedProperties(QueryStart.WithDatabase(dbConnector));

            // This model is acceptable for use in a context without a case selected, so we're using the
            // automatically defined default properties to populate the inital row here.

            defaultProperties = new EdaSharedProperties().GetSharedProperties();
            // Every default value is written on each call. How repeated calls on rows that already
            // exist are handled is left to the repository.
            edaSharedRepo.AddProperties(defaultProperties.ToList());
        }

        /// <summary>
        /// Runs all necessary startup validations on management data
        /// </summary>
        /// <remarks>
        /// Long term, we may want to avoid running these every time a management context is built,
        /// but there's really no major side-effect to running them on every load so it's perfectly acceptable
        /// to always update any necessary column values.
        /// </remarks>
        private void RunManagementValidations()
        {
            // Runs before ValidateNist because the work-priority order is needed whatever the NIST
            // state is.
            CaseListings.ReOrderWorkPriorities();

            ValidateNist();
        }

        private void ValidateNist()
        {
            DbConnectionTestResult nistConnectionResult;
            DbConnector nistConnection;

            // Checked on the cached properties before Refresh, so only an outstanding flag costs a
            // reload and a connection test.
            if (!SharedProperties.RequireNistValidation)
            {
                return;
            }

            // Refresh happens after the flag check, so the raw setting read next is the current
            // database value, not a cached one.
            SharedProperties.Refresh();  // Ensure we have validated latest nist value from database

            // Determine nist connection from previously entered setting (may or may not be fully-qualified

            nistConnection = DbConnector.Parse(SharedProperties.NistDatabaseRaw);

            // Fill in blank fields with defaults

            if (string.IsNullOrWhiteSpace(nistConnection.Server))
            {
                // Any part missing from the stored setting falls back to the management
                // connection. For example, a stored value naming only a database uses this server
                // and these credentials.
                nistConnection.Server = UnderlyingDbConn.Server;
            }

            if (string.IsNullOrWhiteSpace(nistConnection.Database))
            {
                // Fixed default database name when the setting gives none.
                nistConnection.Database = "EDA_NIST";
            }

            if (string.IsNullOrWhiteSpace(nistConnection.Login))
            {
                nistConnection.Login = UnderlyingDbConn.Login;
            }

            if (string.IsNullOrWhiteSpace(nistConnection.Password))
            {
                nistConnection.Password = UnderlyingDbConn.Password;
            }

            // Test resulting connection

            nistConnectionResult = QueryStart.WithDatabase(nistConnection)
                                                 .AsAdmin()
                                                 .TestConnection(false, -1);

            // Clear unsuccessful connections

            if ((nistConnectionResult.ConnectionException != null) || !nistConnectionResult.CanConnect
                || !nistConnectionResult.DatabaseExists)
            {
                // Any failure clears the stored connection: an exception, being unable to connect,
                // or the database not existing. This makes a later lookup find no value instead of
                // a broken one.
                SharedProperties.NistDatabase = null;
            }
            else
            {
                // Set successful connections

                SharedProperties.NistDatabase = nistConnection.GenerateConnectionString(ignoreDatabase: true,
                                                                                        timeout: 5);
            }

            // Cleared on success and on failure alike, so a failed test is not retried on every
            // load until something sets the flag again.
            SharedProperties.RequireNistValidation = false;
        }

        #endregion
    }

    /// <summary>
    /// Provides helper methods for email hashing
    /// </summary>
    public static partial class EmailHashingHelper
    {
        /// <summary>
        /// The suffix for the default recipient's name
        /// </summary>
        public const string DefaultTemplateNameSuffix = " (default)";

        /// <summary>
        /// Generates a hash for a given list of roster members
        /// </summary>
        /// <param name="members">The roster members to hash</param>
        /// <returns>The hash of a list of roster memebrs</returns>
        public static string GenerateMemberListHash(SortedSet<HashMemberDisplayInfo> members)
            => GenerateMemberListHash(members.Select(member => member.Id).ToList());
    }
}
