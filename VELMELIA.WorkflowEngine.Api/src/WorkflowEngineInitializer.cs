using System;
using System.Threading.Tasks;
using VELMELIA.GenUtils.Configuration;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Util;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.DatabaseRepository;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.Api
{
    /// <summary>
    /// Initializer for a workflow engine instance
    /// </summary>
    internal sealed class WorkflowEngineInitializer : IWorkflowEngineInitializer
    {
        /// <summary>
        /// Gets the file.
        /// </summary>
        /// <value>The file.</value>
        private readonly IFile File;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowEngineInitializer"/> class.
        /// </summary>
        /// <param name="file">The file interface.</param>
        internal WorkflowEngineInitializer(IFile file)
        {
            this.File = file;
        }

        /// <summary>
        /// Creates or updates configuration file. Setup function. The configuration file holds information about the workflow engine such as the repository connection.
        /// </summary>
        /// <param name="initializationSettings">The local configuration settings to be saved to the configuration file.</param>
        /// <exception cref="ConfigurationFileException">Error saving settings to the WorkflowEngine configuration file at  + filePath</exception>
        public void CreateUpdateConfigurationFile(LocalConfigurationFileInitializationSettings initializationSettings)
        {
            var filePath = WorkflowEnginePaths.WorkflowEngineSettingsConfigurationFile;
            // Without the overwrite flag an existing file is left untouched, and the call returns
            // quietly without checking whether the connector in the file matches the one supplied.
            if (!initializationSettings.OverwriteLocalConfigurationFileIfExists && this.File.Exists(filePath))
                return;

            // Passing false gives settings that are not read from storage, so values not set below
            // come from defaults rather than from any existing file.
            var settings = WorkflowEngineHelper.GetWorkflowEngineSettings(false);
            // Windows authentication is chosen only when the connector asks for it; otherwise SQL
            // authentication is stored, together with the login and password set below.
            settings.AuthMode = initializationSettings.RepositoryConnector.UseWindowsAuthentication ? SqlAuthenticationMode.Windows : SqlAuthenticationMode.Sql;
            settings.Database = initializationSettings.RepositoryConnector.Database;
            settings.Login = initializationSettings.RepositoryConnector.Login;
            settings.Password = initializationSettings.RepositoryConnector.Password;
            settings.Server = initializationSettings.RepositoryConnector.Server;

            try
            {
                settings.Save();
            }
            catch (Exception e)
            {
                // The message carries the file path so the caller can see which location could not
                // be written.
                throw new ConfigurationFileException(
                    "Error saving settings to the WorkflowEngine configuration file at " + filePath, e);
            }
        }

        /// <summary>
        /// Creates a new repository setup for WorkflowEngine use. (Create database structure to support repository). If it fails the method return exception details.
        /// </summary>
        /// <param name="repositoryConnector">The database repository connector.</param>
        /// <exception cref="DatabaseAlreadyExistsException">Database already exists</exception>
        /// <exception cref="FailedToCreateDatabaseException">There was an issue creating the database for connection:  + repositoryConnector.ToLogString()</exception>
        public void CreateWorkflowRepository(DbConnector repositoryConnector)
        {
            // Running the async version on a pool thread and blocking on it avoids deadlocking
            // callers that have a synchronization context. The other blocking wrappers in this
            // class follow the same pattern.
            Task.Run(() => this.CreateWorkflowRepositoryAsync(repositoryConnector)).RunSync();
        }

        /// <summary>
        /// Creates a new repository setup for WorkflowEngine use. (Create database structure to support repository). If it fails the method return exception details.
        /// </summary>
        /// <param name="repositoryConnector">The database repository connector.</param>
        /// <exception cref="FailedToCreateDatabaseException">There was an issue creating the database for connection:  + repositoryConnector.ToLogString()</exception>
        /// <exception cref="DatabaseAlreadyExistsException">Database already exists</exception>
        public async Task CreateWorkflowRepositoryAsync(DbConnector repositoryConnector)
        {
            // The provider is built before the try block, so an empty connector raises
            // InvalidRepositoryConnectorException and is not reported as a creation failure.
            var dataAdmin = WorkflowEngineHelper.GetRepositoryProvider(repositoryConnector).RepositoryAdministrator;
            try
            {
                await dataAdmin.CreateDatabaseAsync().ConfigureAwait(false);
            }
            catch (DatabaseCreationFailureException)
            {
                // This catch must stay before the general one: a DatabaseCreationFailureException
                // is reported as the database already existing, and its original exception is not
                // kept.
                throw new DatabaseAlreadyExistsException("Database already exists");
            }
            catch (Exception e)
            {
                // Every other failure is wrapped with the connector's log string, so the
                // connection can be seen in logs.
                throw new FailedToCreateDatabaseException("There was an issue creating the database for connection: " + repositoryConnector.ToLogString(), e);
            }
        }

        /// <summary>
        /// Deserialize a workflow engine repository. (This will connect to a database and insert the serialized data)
        /// Deletes existing data first. Will Populate the workflow engine applications/application versions, server configuration, broker instances, and 
        /// Created jobs queues. Can also load jobs into the queue. It then returns the new number of jobs that exist in the job queue.
        /// if it fails an exception is thrown.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="repositoryConnector">The database repository connector.</param>
        /// <exception cref="VELMELIA.WorkflowEngine.Repository.SerializationFailureException">The workflow repository failed to be deserialized from the file at  + filePath</exception>
        public void DeserializeRepositoryFromFile(string filePath, DbConnector repositoryConnector)
        {
            Task.Run(() => this.DeserializeRepositoryFromFileAsync(filePath, repositoryConnector)).RunSync();
        }

        /// <summary>
        /// Deserialize a workflow engine repository. (This will connect to a database and insert the serialized data)
        /// Deletes existing data first. Will Populate the workflow engine applications/application versions, server configuration, broker instances, and 
        /// Created jobs queues. Can also load jobs into the queue. It then returns the new number of jobs that exist in the job queue.
        /// if it fails an exception is thrown.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="repositoryConnector">The database repository connector.</param>
        /// <exception cref="VELMELIA.WorkflowEngine.Repository.SerializationFailureException">The workflow repository failed to be deserialized from the file at  + filePath</exception>
        public async Task DeserializeRepositoryFromFileAsync(string filePath, DbConnector repositoryConnector)
        {
            // The whole file is read into memory before any database work, so a missing or
            // unreadable file fails before the repository is touched.
            var json = this.File.ReadAllText(filePath);
            // Any replacing of existing data happens inside the serializer; this method only hands
            // it the file text.
            await WorkflowEngineHelper.GetRepositoryProvider(repositoryConnector).GetSerializer().DeserializeAsync(json).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the locally stored settings.
        /// </summary>
        /// <returns>IWorkflowEngineSettings.</returns>
        /// <exception cref="ConfigurationFileException">The local WorkflowEngine configuration file does not exist at:  + configurationFilePath</exception>
        public IWorkflowEngineSettings GetLocallyStoredSettings()
        {
            var configurationFilePath = WorkflowEnginePaths.WorkflowEngineSettingsConfigurationFile;
            // The existence check comes first because reading from storage would otherwise fail
            // with a less specific repository error.
            if (!this.LocalConfigurationSettingsFileExists())
                throw new ConfigurationFileException("The local WorkflowEngine configuration file does not exist at: " + configurationFilePath);
            return WorkflowEngineHelper.GetWorkflowEngineSettings(true);
        }

        /// <summary>
        /// Locals the configuration settings file exists.
        /// </summary>
        /// <returns><c>true</c> if the local configuration file exists, <c>false</c> otherwise.</returns>
        public bool LocalConfigurationSettingsFileExists()
        {
            var filePath = WorkflowEnginePaths.WorkflowEngineSettingsConfigurationFile;
            return this.File.Exists(filePath);
        }

        /// <summary>
        /// Serializes a workflow engine repository to a file. It Gets serialized data from a database and writes it to the file.  If it fails an exception is thrown.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="repositoryConnector">The database repository connector.</param>
        /// <param name="serializations">The serializations.</param>
        /// <param name="maxNumberOfEntriesPerRepository">The maximum number of entries per repository.</param>
        public void SerializeRepositoryToFile(string filePath, DbConnector repositoryConnector, RepositorySerializations serializations, int maxNumberOfEntriesPerRepository)
        {
            Task.Run(() => this.SerializeRepositoryToFileAsync(filePath, repositoryConnector, serializations, maxNumberOfEntriesPerRepository)).RunSync();
        }

        /// <summary>
        /// Serializes a workflow engine repository to a file. It Gets serialized data from a database and writes it to the file.  If it fails an exception is thrown.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="repositoryConnector">The database repository connector.</param>
        /// <param name="serializations">The serializations.</param>
        /// <param name="maxNumberOfEntriesPerRepository">The maximum number of entries per repository.</param>
        public async Task SerializeRepositoryToFileAsync(string filePath, DbConnector repositoryConnector, RepositorySerializations serializations, int maxNumberOfEntriesPerRepository)
        {
            var provider = WorkflowEngineHelper.GetRepositoryProvider(repositoryConnector);
            // The file is written only after serialization has finished, so a failed serialization
            // leaves any existing file unchanged.
            var json = await provider.GetSerializer().SerializeAsync(serializations, maxNumberOfEntriesPerRepository).ConfigureAwait(false);
            this.File.WriteAllText(filePath, json);
        }

        /// <summary>
        /// Sets up local server as broker.
        /// </summary>
        /// <param name="initializationSettings">The broker initialization settings.</param>
        /// <exception cref="WorkflowRepositoryException">Error encountered when trying to add the broker instance configuration data. Servername: + initializationSettings.LocalServerName</exception>
        public void SetupLocalServerAsBroker(BrokerInstanceInitializationSettings initializationSettings)
        {
            Task.Run(() => this.SetupLocalServerAsBrokerAsync(initializationSettings)).RunSync();
        }

        /// <summary>
        /// Sets up local server as broker.
        /// </summary>
        /// <param name="initializationSettings">The initialization settings.</param>
        /// <exception cref="WorkflowRepositoryException">Error encountered when trying to add the broker instance configuration data. Servername: + initializationSettings.LocalServerName</exception>
        public async Task SetupLocalServerAsBrokerAsync(BrokerInstanceInitializationSettings initializationSettings)
        {
            var provider = WorkflowEngineHelper.GetRepositoryProvider(initializationSettings.RepositoryConnector);
            // The last argument is true only when the broker priority is zero. For example,
            // priority 0 gives true and priority 1 gives false.
            var brokerInstanceInfo = new BrokerInstanceInfo(initializationSettings.LocalServerName, initializationSettings.ConnectionInfo, initializationSettings.BrokerPriority,
                initializationSettings.BrokerPriority == 0);
            try
            {
                // Only the add call is wrapped. Errors from building the provider or the info
                // object reach the caller unwrapped.
                await provider.ConfigurationRepository.BrokerInstanceRepository.AddBrokerInstanceAsync(brokerInstanceInfo).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw new WorkflowRepositoryException("Error encountered when trying to add the broker instance configuration data. Servername: " + initializationSettings.LocalServerName, e);
            }
        }

        /// <summary>
        /// Sets up local server for processing.
        /// </summary>
        /// <param name="initializationSettings">The server initialization settings.</param>
        /// <exception cref="WorkflowRepositoryException">Error encountered when trying to add the server configuration data. Servername: + initializationSettings.LocalServerName</exception>
        public void SetupLocalServerAsProcessingServer(LocalServerProcessingInitializationSettings initializationSettings)
        {
            Task.Run(() => this.SetupLocalServerAsProcessingServerAsync(initializationSettings)).RunSync();
        }

        /// <summary>
        /// Sets up local server for processing.
        /// </summary>
        /// <param name="initializationSettings">The server initialization settings.</param>
        /// <exception cref="WorkflowRepositoryException">Error encountered when trying to add the server configuration data. Servername: + initializationSettings.LocalServerName</exception>
        public async Task SetupLocalServerAsProcessingServerAsync(LocalServerProcessingInitializationSettings initializationSettings)
        {
            var provider = WorkflowEngineHelper.GetRepositoryProvider(initializationSettings.RepositoryConnector);
            // The server's core count and installed application versions are stored as given, with
            // no checking in this method.
            var dataObject = new ServerConfigurationData(initializationSettings.LocalServerName, initializationSettings.NumberOfCores, initializationSettings.ConnectionInfo,
                initializationSettings.InstalledApplicationVersions);
            try
            {
                // As with the broker setup, only the add call is wrapped, so an empty connector
                // still raises InvalidRepositoryConnectorException.
                await provider.ConfigurationRepository.ServerConfigurationRepository.AddServerConfigurationAsync(dataObject).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw new WorkflowRepositoryException("Error encountered when trying to add the server configuration data. Servername: " + initializationSettings.LocalServerName, e);
            }
        }

        /// <summary>
        /// Checks to see if the Workflows repository exists/can be reached.
        /// </summary>
        /// <param name="repositoryConnector">The database repository connector.</param>
        /// <returns>The result of checking whether the repository exists and was able to be reached.</returns>
        public RepositoryTestResult WorkflowRepositoryExists(DbConnector repositoryConnector)
        {
            return Task.Run(() => this.WorkflowRepositoryExistsAsync(repositoryConnector)).RunSync();
        }

        /// <summary>
        /// Checks to see if the Workflows repository exists/can be reached.
        /// </summary>
        /// <param name="repositoryConnector">The database repository connector.</param>
        /// <returns>The result of checking whether the repository exists and was able to be reached.</returns>
        public async Task<RepositoryTestResult> WorkflowRepositoryExistsAsync(DbConnector repositoryConnector)
        {
            // An empty connector throws here instead of giving a failed test result.
            return new RepositoryTestResult(await WorkflowEngineHelper.GetRepositoryProvider(repositoryConnector).ValidateRepositoryAvailableAsync().ConfigureAwait(false));
        }
    }
}
