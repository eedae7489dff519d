using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using VELMELIA.GenUtils.Encryption;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using IXVARO.Eda.Config;
using IXVARO.Eda.Models;
using IXVARO.Eda.Util;
using IXVARO.EdaCommon;
using IXVARO.EdaCommon.Encryption;
using IXVARO.EdaData.Indexing;
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository;
using IXVARO.EdaRepository.Management;

namespace IXVARO.Eda.Management
{
    public class EdaSharedProperties
    {
        private static readonly BindingFlags BaseBindingFlags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public;
        private static readonly object settingsPropertyLock = new object();
        private static readonly IEncryptor Encryptor = new Encryptor();

        private string _schemaVersion = "1";
        private DateTime _maintenanceLastRun = new DateTime(0L);
        private string _homeDirectory = Paths.EdaDefaultHomeDir;
        private string _licenseServer = "";
        private int _commandTimeout = 1500;
        private int _longCommandTimeout = 7200;
        private int _agentRespondingTimeout = 7200;
        private bool _isServiceVersionCheckEnabled = true;
        private string _requiredServiceVersionString = "0.0";
        private int _defaultEmailHashConfigurationId = 1;
        private bool _followStrictCasePriority = true;
        private int _agentKillShutdownTimeout = 5;
        private ProcessPriorityClass _processPriorityClass = ProcessPriorityClass.Normal;
        private int _blackListThreshold = 5;
        private bool _enableBlockingWindowSuppression = true;
        private int _maintenanceInterval = 7;
        private int _pollingInterval = 5;
        private int _serviceClientTimeout = 60;
        private int _serviceLogMaxAge = 7;
        private int _shutdownTimeout = 10;
        private string _notificationsSmtpServer = string.Empty;
        private int _notificationsSmtpPort = 25;
        private string _notificationsSmtpUserId = string.Empty;
        private string _notificationsSmtpPassword = string.Empty;
        private string _ixvaroCaseListDbType = DatabaseEngine.SqlServer.ToString();
        private string _ixvaroFileTypeDbType = DatabaseEngine.SqlServer.ToString();
        private string _nistDbName = "EDA_NIST"; //Also hard-coded inside SettingsStore
        private int _cacheFileRetentionDays = 30;
        private string _applicationName = "PriviDor Explore Web";
        private string _imagingServiceFileDataUrl = "";
        private string _imagingServicePrizmConfigurationFileLocation = "";
        private string _imagingServiceHandlerUriPrefix = "../pcc.ashx";
        private bool _requireNistValidation = true;
        private List<EdaSharedProperty> _propertySet;    //Complete set of properties in [eda_shared_properties] within a given configDb
        private bool _blockSave;
        private readonly IEdaSharedPropertiesRepository PropertiesRepo;

        private event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This property indicates whether the current instance of PropertyDictionary is backed by a valid [eda_shared_properties] table content.
        /// </summary>
        [Browsable(false)]
        public bool Connected { get; protected internal set; }

        /// <summary>
        /// Reads the table before subscribing the save handler, so the load itself never triggers
        /// writes.
        /// </summary>
        internal EdaSharedProperties(IEdaSharedPropertiesRepository edaSharedPropertiesRepository)
        {
            PropertiesRepo = edaSharedPropertiesRepository;
            Connected = true;
            ReadAllProperties();

            PropertyChanged += Properties_PropertyChanged;
        }

        /// <summary>
        /// Without a repository the instance is not connected. Reading and saving do nothing, and
        /// the field defaults stay in effect.
        /// </summary>
        public EdaSharedProperties()
        {
            Connected = false;
        }

        public void Refresh()
        {
            ReadAllProperties();
        }

        public bool PropertyExistsInTable(string propertyName)
        {
            if (_propertySet == null)
                return false;
            return (_propertySet.FirstOrDefault(p => string.Compare(p.Name, propertyName, ignoreCase: true) == 0) != null);
        }

        private void Properties_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each change is written to the table at once, one property per call.
            if (!_blockSave)
                SaveProperty(e.PropertyName);
        }

        /// <summary>
        /// Refreshes the current instance of <see cref="EdaSharedProperties"/> to reflect the properties that are currently saved in the [eda_shared_properties] table.
        /// </summary>
        private void ReadAllProperties()
        {
            if (!Connected)
                return;

            try
            {
                // Setting each property raises PropertyChanged. This flag stops those changes from
                // being written back to the table while it is being read. The finally block clears
                // the flag even if reading or converting throws.
                _blockSave = true;

                // The list holds every row, including names with no matching property, so
                // PropertyExistsInTable can answer for them too.
                _propertySet = new List<EdaSharedProperty>();
                foreach (EdaSharedProperty property in PropertiesRepo.GetAllProperties())
                {
                    _propertySet.Add(property);

                    // The name match is case-sensitive here, while PropertyExistsInTable ignores
                    // case.
                    var p = SettingProperties.FirstOrDefault(t => t.Name == property.Name);
                    if (p == null)
                        continue;
                    // Rows whose stored text does not convert to the property type leave the
                    // current value, or the field default, in place.
                    var valueToSet = property.Value.CastStoredPropertyValue(p.PropertyType);
                    if (valueToSet != null)
                        p.SetValue(this, valueToSet, null);
                }
            }
            finally
            {
                _blockSave = false;
            }
        }

        /// <summary>
        /// Saves a single property to the [eda_shared_properties] table of the open database.
        /// </summary>
        /// <param name="propertyName">The name of the property to be saved.</param>
        private void SaveProperty(string propertyName)
        {
            if (!Connected)
                return;

            //Try to find a matching PropertyInfo object 
            PropertyInfo p = SettingProperties.FirstOrDefault(p1 => p1.Name == propertyName);
            // Only public settings properties are saved. Names outside SettingProperties are
            // ignored.
            if (p == null)
                return;
            //Convert property value to a string.
            string settingValue = GetStoredPropertyValue(p);
            //Write new property value to database;
            PropertiesRepo.SetPropertyValue(propertyName, settingValue);
        }

        public ICollection<EdaSharedProperty> GetSharedProperties()
        {
            return SettingProperties.Select(x => new EdaSharedProperty {Name = x.Name, Value = GetStoredPropertyValue(x)}).ToList();
        }

        private string GetStoredPropertyValue(PropertyInfo p)
        {
            return p.Name == nameof(ActiveDirectoryPassword)
                ? _activeDirectoryPassword ?? string.Empty
                : SettingsHelper.GetPropertyInfoValue(this, p);
        }

        /// <summary>
        /// Only returns back the requested property
        /// </summary>
        public static T GetProperty<T>(DbConnector connector, System.Linq.Expressions.Expression<Func<EdaSharedProperties, T>> expression)
        {
            // Builds a connected instance, which reads the whole table, just to evaluate one
            // property.
            var sharedProperties = new EdaSharedProperties(EdaDatabaseRepositoryProvider.GetEdaSharedProperties(QueryStart.WithDatabase(connector)));
            var compiled = expression.Compile();

            return compiled.Invoke(sharedProperties);
        }

        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The schema version of the current configuration database. This value is set by the IXVARO.EdaRepository.ConfigurationDatabaseRepository methods. Based on the connection string provided at instantiation.
        /// </summary>
        public string SchemaVersion
        {
            get { return _schemaVersion; }
            set
            {
                if (value == _schemaVersion)
                    return;
                _schemaVersion = value;
                RaisePropertyChanged();
            }
        }

        public bool ServiceRunMigrations
        {
            get => _serviceRunMigrations;
            set
            {
                if (value == _serviceRunMigrations)
                    return;
                _serviceRunMigrations = value;
                RaisePropertyChanged();
            }
        }

        ///<summary>Returns the date time of the last maintenance run</summary>
        public DateTime MaintenanceLastRun
        {
            get { return _maintenanceLastRun; }
            set
            {
                if (value == _maintenanceLastRun)
                    return;
                _maintenanceLastRun = value;
                RaisePropertyChanged();
            }
        }

        ///<summary>Gets or sets the file name to .NET interface library on the PriviDor Review server</summary>
        public string PriviDorCommunicatorInterfaceLibrary
        {
            get { return _priviDorCommunicatorInterfaceLibrary; }
            set
            {
                if (value == _priviDorCommunicatorInterfaceLibrary)
                    return;
                _priviDorCommunicatorInterfaceLibrary = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the connection string to the PriviDor Review database
        /// </summary>
        public string DalveVanDatabase
        {
            get => _dalveVanDatabase;
            set
            {
                // Unprotect decides whether the value is already protected. An empty or whitespace
                // result means plain text, which is encrypted for storage while the plain form
                // goes to the Raw copy. Otherwise the value is stored as given and its decrypted
                // form becomes the Raw copy.
                var decrypted = PassProtector.Unprotect(value);

                if (string.IsNullOrWhiteSpace(decrypted))
                {
                    _dalveVanDatabase = Encryptor.Encrypt(value);
                    DalveVanDatabaseRaw = value;
                }
                else
                {
                    _dalveVanDatabase = value;
                    DalveVanDatabaseRaw = decrypted;
                }

                // There is no equality check, unlike the other setters, so every assignment raises
                // the change and saves again. That includes the assignment made while loading,
                // which saving ignores.
                RaisePropertyChanged();
            }
        }

        [Browsable(false)]
        public string DalveVanDatabaseRaw { get; private set; }

        ///<summary>Gets or sets the root directory where callback files are stored</summary>
        public string DalveVanCallbackFolder
        {
            get { return _dalveVanCallbackFolder; }
            set
            {
                if (value == _dalveVanCallbackFolder)
                    return;
                _dalveVanCallbackFolder = value;
                RaisePropertyChanged();
            }
        }

        public string HomeDirectory
        {
            get { return _homeDirectory; }
            set
            {
                if (value == _homeDirectory)
                    return;
                _homeDirectory = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Default set of properties on the Index Tab that should be excluded from all cases.
        /// </summary>
        public IndexItemFields DefaultExcludedIndexFields
        {
            get { return _defaultExcludedIndexFields; }
            set
            {
                if (value == _defaultExcludedIndexFields)
                    return;
                _defaultExcludedIndexFields = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Returns the license server's name on the network
        /// </summary>
        public string LicenseServer
        {
            get { return _licenseServer; }
            set
            {
                if (value == _licenseServer)
                    return;
                _licenseServer = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the logo which EDA uses within the Administration Manager. The supplied path is relative to the Program Files\IXVARO\IXVAROEnterpriseDiscoveryServer directory.
        /// </summary>
        public string LogoFilename
        {
            get { return _logoFilename; }
            set
            {
                if (value == _logoFilename)
                    return;
                _logoFilename = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the default command timeout for normal SQL queries that do not have specified timeouts.
        /// </summary>
        public int CommandTimeout
        {
            get { return _commandTimeout; }
            set
            {
                if (value == _commandTimeout)
                    return;
                _commandTimeout = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the default command timeout for potentially long-running SQL queries that do not have specified timeouts.
        /// </summary>
        public int LongCommandTimeout
        {
            get { return _longCommandTimeout; }
            set
            {
                if (value == _longCommandTimeout)
                    return;
                _longCommandTimeout = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the timeout interval that EDA will wait for an agent to respond to a request. This value is
        /// used when calling an agent's method that doesn't require a return value.
        /// </summary>
        public int AgentRespondingTimeout
        {
            get { return _agentRespondingTimeout; }
            set
            {
                if (value == _agentRespondingTimeout)
                    return;
                _agentRespondingTimeout = value;
                RaisePropertyChanged();
            }
        }

        public bool IsServiceVersionCheckEnabled
        {
            get { return _isServiceVersionCheckEnabled; }
            set
            {
                if (value == _isServiceVersionCheckEnabled)
                    return;
                _isServiceVersionCheckEnabled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Represents whether the EDA Web product is installed and use of it is permitted.
        /// </summary>
        public bool IsEdaWebInstalled
        {
            get { return _isEdaWebInstalled; }
            set
            {
                if (value == _isEdaWebInstalled)
                    return;
                _isEdaWebInstalled = value;
                RaisePropertyChanged();
            }
        }

        public int RequiredServiceVersion
        {
            get { return _requiredServiceVersion; }
            set
            {
                if (value == _requiredServiceVersion)
                    return;
                _requiredServiceVersion = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the version of the EDA Service that this place requires and enforces for all computers that will 
        /// be concurrently accessing the same places.
        /// </summary>
        public string RequiredServiceVersionString
        {
            get { return _requiredServiceVersionString; }
            set
            {
                if (value == _requiredServiceVersionString)
                    return;
                _requiredServiceVersionString = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the id of the default email hash configuration.
        /// </summary>
        public int DefaultEmailHashConfigurationId
        {
            get { return _defaultEmailHashConfigurationId; }
            set
            {
                if (value == _defaultEmailHashConfigurationId)
                    return;
                _defaultEmailHashConfigurationId = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the default level at which EDA processes electronic messages & attachments
        /// </summary>
        public FilterProcessingLevels DefaultFilterProcessingLevel
        {
            get { return _defaultFilterProcessingLevel; }
            set
            {
                if (value == _defaultFilterProcessingLevel)
                    return;
                _defaultFilterProcessingLevel = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets whether EDA follows a strict enforcement of case priority for allocation of computer resources. This 
        /// will be filled by case priority in the order that cases appear within the Case List. Default value is True as of EDA 2018.
        /// </summary>
        public bool FollowStrictCasePriority
        {
            get { return _followStrictCasePriority; }
            set
            {
                if (value == _followStrictCasePriority)
                    return;
                _followStrictCasePriority = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A wait timeout in seconds used for nice agent shutdowns. The wait time
        /// is used just in case the agents are busy and can't respond. Eda kills
        /// the agents after the timeout if the agents can't shutdown.
        /// </summary>
        public int AgentKillShutdownTimeout
        {
            get { return _agentKillShutdownTimeout; }
            set
            {
                if (value == _agentKillShutdownTimeout)
                    return;
                _agentKillShutdownTimeout = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ProcessPriorityClass"/> for the processes of agents running on an EDA computer.
        /// </summary>
        public ProcessPriorityClass AgentProcessPriority
        {
            get { return _processPriorityClass; }
            set
            {
                if (value == _processPriorityClass)
                    return;
                _processPriorityClass = value;
                RaisePropertyChanged();
            }
        }

        public int BlackListThreshold
        {
            get { return _blackListThreshold; }
            set
            {
                if (value == _blackListThreshold)
                    return;
                _blackListThreshold = value;
                RaisePropertyChanged();
            }
        }

        public bool EnableBlockingWindowSuppression
        {
            get { return _enableBlockingWindowSuppression; }
            set
            {
                if (value == _enableBlockingWindowSuppression)
                    return;
                _enableBlockingWindowSuppression = value;
                RaisePropertyChanged();
            }
        }

        ///<summary>Gets or sets how often maintenance should be performed</summary>
        public int MaintenanceInterval
        {
            get { return _maintenanceInterval; }
            set
            {
                if (value == _maintenanceInterval)
                    return;
                _maintenanceInterval = value;
                RaisePropertyChanged();
            }
        }

        public int PollingInterval
        {
            get { return _pollingInterval; }
            set
            {
                if (value == _pollingInterval)
                    return;
                _pollingInterval = value;
                RaisePropertyChanged();
            }
        }

        public int ServiceClientTimeout
        {
            get { return _serviceClientTimeout; }
            set
            {
                if (value == _serviceClientTimeout)
                    return;
                _serviceClientTimeout = value;
                RaisePropertyChanged();
            }
        }

        public int ServiceLogMaxAge
        {
            get { return _serviceLogMaxAge; }
            set
            {
                if (value == _serviceLogMaxAge)
                    return;
                _serviceLogMaxAge = value;
                RaisePropertyChanged();
            }
        }

        public int ShutdownTimeout
        {
            get { return _shutdownTimeout; }
            set
            {
                if (value == _shutdownTimeout)
                    return;
                _shutdownTimeout = value;
                RaisePropertyChanged();
            }
        }

        public string NotificationsSmtpServer
        {
            get { return _notificationsSmtpServer; }
            set
            {
                if (value == _notificationsSmtpServer)
                    return;
                _notificationsSmtpServer = value;
                RaisePropertyChanged();
            }
        }

        public int NotificationsSmtpPort
        {
            get { return _notificationsSmtpPort; }
            set
            {
                if (value == _notificationsSmtpPort)
                    return;
                _notificationsSmtpPort = value;
                RaisePropertyChanged();
            }
        }

        public string NotificationsSmtpUserId
        {
            get { return _notificationsSmtpUserId; }
            set
            {
                if (value == _notificationsSmtpUserId)
                    return;
                _notificationsSmtpUserId = value;
                RaisePropertyChanged();
            }
        }

        public string NotificationsSmtpPassword
        {
            get => _notificationsSmtpPassword;
            set
            {
                // Same protected-or-plain test as DalveVanDatabase. The stored field is the
                // protected form and NotificationsSmtpPasswordRaw holds the plain text.
                var decrypted = PassProtector.Unprotect(value);

                if (string.IsNullOrWhiteSpace(decrypted))
                {
                    _notificationsSmtpPassword = Encryptor.Encrypt(value);
                    NotificationsSmtpPasswordRaw = value;
                }
                else
                {
                    _notificationsSmtpPassword = value;
                    NotificationsSmtpPasswordRaw = decrypted;
                }

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Person Auditing Notifications - When enabled Email communication is transmitted using TLS/SSL protocol.
        /// </summary>
        public bool NotificationsSmtpUseTlsSsl
        {
            get { return _notificationsSmtpUseTlsSsl; }
            set
            {
                if (value == _notificationsSmtpUseTlsSsl)
                    return;
                _notificationsSmtpUseTlsSsl = value;
                RaisePropertyChanged();
            }
        }

        [Browsable(false)]
        public string NotificationsSmtpPasswordRaw { get; private set; }

        /// <summary>
        /// The database type of the Case List (using the <see cref="DatabaseEngine"/> class)
        /// </summary>
        public string IxvaroCaseListDbType
        {
            get => _ixvaroCaseListDbType;
            set
            {
                if (value == _ixvaroCaseListDbType)
                    return;
                _ixvaroCaseListDbType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The hash-encoded locator GUID to the IXVARO Case List
        /// </summary>
        public string IxvaroCaseListDatabase
        {
            get => _ixvaroCaseListDatabase;
            set
            {
                // Same protected-or-plain test as DalveVanDatabase. IxvaroCaseListDatabaseRaw
                // keeps the plain form for use.
                var decrypted = PassProtector.Unprotect(value);

                if (string.IsNullOrWhiteSpace(decrypted))
                {
                    _ixvaroCaseListDatabase = Encryptor.Encrypt(value);
                    IxvaroCaseListDatabaseRaw = value;
                }
                else
                {
                    _ixvaroCaseListDatabase = value;
                    IxvaroCaseListDatabaseRaw = decrypted;
                }

                RaisePropertyChanged();
            }
        }


        [Browsable(false)]
        public string IxvaroCaseListDatabaseRaw { get; private set; }

        public string IxvaroCasesDirectory
        {
            get => _ixvaroCasesDirectory;
            set
            {
                if (value == _ixvaroCasesDirectory)
                    return;
                _ixvaroCasesDirectory = value;
                RaisePropertyChanged();
            }
        }

        public string IxvaroImagesDirectory
        {
            get => _ixvaroImagesDirectory;
            set
            {
                if (value == _ixvaroImagesDirectory)
                    return;
                _ixvaroImagesDirectory = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The database type of the IXVARO File Type Database (using the <see cref="DatabaseEngine"/> class)
        /// </summary>
        public string IxvaroFileTypeDbType
        {
            get => _ixvaroFileTypeDbType;
            set
            {
                if (value == _ixvaroFileTypeDbType)
                    return;
                _ixvaroFileTypeDbType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The hash-encoded locator GUID to the IXVARO File Type Database
        /// </summary>
        public string IxvaroFileTypeDatabase
        {
            get => _ixvaroFileTypeDatabase;
            set
            {
                // Same protected-or-plain test as DalveVanDatabase. IxvaroFileTypeDatabaseRaw
                // keeps the plain form for use.
                var decrypted = PassProtector.Unprotect(value);

                if (string.IsNullOrWhiteSpace(decrypted))
                {
                    _ixvaroFileTypeDatabase = Encryptor.Encrypt(value);
                    IxvaroFileTypeDatabaseRaw = value;
                }
                else
                {
                    _ixvaroFileTypeDatabase = value;
                    IxvaroFileTypeDatabaseRaw = decrypted;
                }

                RaisePropertyChanged();
            }
        }


        [Browsable(false)]
        public string IxvaroFileTypeDatabaseRaw { get; private set; }


        [Browsable(false)]
        public bool IsSqlFileTypeManagementConfigured()
        {
            // An unparsable type string leaves engine at its default value. It then counts as SQL
            // Server only if that default is SqlServer.
            Enum.TryParse(IxvaroFileTypeDbType, false, out DatabaseEngine engine);
            return !string.IsNullOrWhiteSpace(IxvaroFileTypeDatabase) &&
                   engine == DatabaseEngine.SqlServer;
        }


        [Browsable(false)]
        [Obsolete("NistDbName is obsolete, please use NistDatabase which contains the full connection string instead.")]
        public string NistDbName
        {
            get => _nistDbName;
            set
            {
                if (value == _nistDbName)
                    return;
                _nistDbName = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The hash-encoded connection string to the IXVARO NIST database being updated locally by the PriviDor Janitor.
        /// </summary>
        public string NistDatabase
        {
            get => _nistDatabase;
            set
            {
                // Same protected-or-plain test as DalveVanDatabase. NistDatabaseRaw keeps
                // the plain form for use.
                var decrypted = PassProtector.Unprotect(value);

                if (string.IsNullOrWhiteSpace(decrypted))
                {
                    _nistDatabase = Encryptor.Encrypt(value);
                    NistDatabaseRaw = value;
                }
                else
                {
                    _nistDatabase = value;
                    NistDatabaseRaw = decrypted;
                }

                RaisePropertyChanged();
            }
        }

        [Browsable(false)]
        public string NistDatabaseRaw { get; private set; }

        /// <summary>
        /// Whether Active Directory logins for EDA.Users will be permitted.
        /// </summary>
        public bool ActiveDirectoryLoginsEnabled
        {
            get => _activeDirectoryLoginsEnabled;
            set
            {
                if (value == _activeDirectoryLoginsEnabled)
                    return;
                _activeDirectoryLoginsEnabled = value;
                RaisePropertyChanged();
            }
        }

        public string ActiveDirectoryDomain
        {
            get => _activeDirectoryDomain;
            set
            {
                if (value == _activeDirectoryDomain)
                    return;
                _activeDirectoryDomain = value;
                RaisePropertyChanged();
            }
        }

        public string ActiveDirectoryUsername
        {
            get => _activeDirectoryUsername;
            set
            {
                if (value == _activeDirectoryUsername)
                    return;
                _activeDirectoryUsername = value;
                RaisePropertyChanged();
            }
        }

        public string ActiveDirectoryPassword
        {
            // Unlike the other secrets, the getter returns the plain text and the field alone
            // holds the encrypted form.
            get => PassProtector.Unprotect(_activeDirectoryPassword);
            set
            {
                // Compares against the decrypted current value, so assigning the same password
                // causes no new encryption and no save.
                var decrypted = PassProtector.Unprotect(value);
                var plain = string.IsNullOrWhiteSpace(decrypted) ? value : decrypted;
                if (plain == PassProtector.Unprotect(_activeDirectoryPassword))
                    return;
                _activeDirectoryPassword = string.IsNullOrWhiteSpace(decrypted) ? Encryptor.Encrypt(value) : value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The maximum number of days a file should remain in the Eda.FileCache
        /// </summary>
        public int CacheFileRetentionDays
        {
            get => _cacheFileRetentionDays;
            set
            {
                if (value == _cacheFileRetentionDays)
                    return;
                _cacheFileRetentionDays = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Whether a custom logo is enabled for EDA Web
        /// </summary>
        public bool CustomLogoEnabled
        {
            get => _customLogoEnabled;
            set
            {
                if (value == _customLogoEnabled)
                    return;
                _customLogoEnabled = value;
                RaisePropertyChanged();
            }
        }

        public string ApplicationLogoFileName
        {
            get => _applicationLogoFileName;
            set
            {
                if (value == _applicationLogoFileName)
                    return;
                _applicationLogoFileName = value;
                RaisePropertyChanged();
            }
        }

        public string ApplicationName
        {
            get => _applicationName;
            set
            {
                if (value == _applicationName)
                    return;
                _applicationName = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Whether the IXVARO Imaging Service is enabled.
        /// </summary>
        public bool IsImagingServiceEnabled
        {
            get => _isImagingServiceEnabled;
            set
            {
                if (value == _isImagingServiceEnabled)
                    return;
                _isImagingServiceEnabled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The URL to the file data store from the Eda.Service machine. This is used by
        /// the agents to process images. 
        /// </summary>
        public string ImagingServiceFileDataUrl
        {
            get => _imagingServiceFileDataUrl;
            set
            {
                if (value == _imagingServiceFileDataUrl)
                    return;
                _imagingServiceFileDataUrl = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The location of the PRIZM configuration file on a shared location (must be
        /// a valid UNC path)
        /// </summary>
        public string ImagingServicePrizmConfigurationFileLocation
        {
            get => _imagingServicePrizmConfigurationFileLocation;
            set
            {
                if (value == _imagingServicePrizmConfigurationFileLocation)
                    return;
                _imagingServicePrizmConfigurationFileLocation = value;
                RaisePropertyChanged();
            }
        }

        public string ImagingServiceHandlerUrlPrefix
        {
            get => _imagingServiceHandlerUriPrefix;
            set
            {
                if (_imagingServiceHandlerUriPrefix == value)
                    return;
                _imagingServiceHandlerUriPrefix = value;
                RaisePropertyChanged();
            }
        }

        public bool RequireNistValidation
        {
            get => _requireNistValidation;
            set
            {
                // Same no-change test as the other setters, written with Equals.
                if (value.Equals(_requireNistValidation))
                    return;
                _requireNistValidation = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// If the current version is older than the given version, then the RequiredServiceVersion will be set
        /// </summary>
        /// <param name="serviceVersion"></param>
        public bool SetRequiredServiceVersionIfNewer(Version serviceVersion)
        {
            //Version service 10.7.1.0 is equivalent to the required version number 10700010.
            var currentVersionString = RequiredServiceVersion.ToString();
            if (currentVersionString.StartsWith("107") && !currentVersionString.EndsWith("0"))
                RequiredServiceVersion = 0;

            return PropertiesRepo.SetRequiredServiceVersionIfNewer(serviceVersion, serviceVersion.ToInt(false, false));
        }

        /// <summary>
        /// Checks that the given version meets the service requirement.
        /// </summary>
        /// <param name="serviceVersion">The version to check against.</param>
        public bool ServiceVersionMeetsRequirement(Version serviceVersion)
        {
            return PropertiesRepo.ServiceVersionMeetsRequirement(serviceVersion, serviceVersion.ToInt(false, false));
        }

        /// <summary>
        /// Gets the settings properties from this <see cref="EdaSharedProperties"/>.
        /// </summary>
        /// <returns>A <see cref="List{T}"/> containing the settings properties as <see cref="PropertyInfo"/>.</returns>
        private static List<PropertyInfo> SettingProperties
        {
            get
            {
                lock (settingsPropertyLock)
                {
                    // Built once per process under the lock. Only public instance properties
                    // declared on this class count, and any marked with Browsable of any value are
                    // left out. That keeps Connected, the Raw copies and NistDbName out of the
                    // settings table.
                    if (_settingProperties == null)
                        _settingProperties = typeof(EdaSharedProperties).GetProperties(BaseBindingFlags)
                            .Where(p => p.GetCustomAttributes(typeof(BrowsableAttribute), false).Length == 0)
                            .ToList();
                    return _settingProperties;
                }
            }
        }

        private static List<PropertyInfo> _settingProperties;

        private bool _serviceRunMigrations;
        private string _priviDorCommunicatorInterfaceLibrary;
        private string _dalveVanDatabase;
        private string _dalveVanCallbackFolder;
        private IndexItemFields _defaultExcludedIndexFields;
        private string _logoFilename;
        private bool _isEdaWebInstalled;
        private int _requiredServiceVersion;

        private FilterProcessingLevels _defaultFilterProcessingLevel;
        
        private bool _notificationsSmtpUseTlsSsl;
        private string _ixvaroCaseListDatabase;
        private string _ixvaroCasesDirectory;
        private string _ixvaroImagesDirectory;
        private string _ixvaroFileTypeDatabase;
        private string _nistDatabase;
        private bool _activeDirectoryLoginsEnabled;
        private string _activeDirectoryDomain;
        private string _activeDirectoryUsername;
        private string _activeDirectoryPassword;
        private bool _customLogoEnabled;
        private string _applicationLogoFileName;
        private bool _isImagingServiceEnabled;
        private bool _wfeServiceControlEnabled;

        public bool WFEServiceControlEnabled
        {
            get => _wfeServiceControlEnabled;
            set
            {
                if (value == _wfeServiceControlEnabled)
                    return;
                _wfeServiceControlEnabled = value;
                RaisePropertyChanged();
            }
        }
    }


    public class ManagementStore
    {
        internal ManagementStore(IEdaEnvironment edaEnvironment)
            : this()
        {
            EdaEnvironment = edaEnvironment;
        }

        internal ManagementStore()
        {
        }

        public virtual IEdaEnvironment EdaEnvironment { get; }


    }
}
