using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.Api
{
    /// <summary>
    /// Sets up an engine installation: the local configuration file, the repository database and
    /// the role of the local server. The synchronous and asynchronous members come in pairs with
    /// the same contract.
    /// </summary>
    public interface IWorkflowEngineInitializer
    {
        /// <summary>
        /// Synchronously creates or updates the configuration file, which used to access the repository and obtain engine settings.
        /// If the file does not already exist, the file is created. Otherwise, the file specified database connection information
        /// is updated.This operation will not update any settings already existing in the file - it will simply add the missing,
        /// but needed information to the file. This is a blocking call.
        /// </summary>
        /// <param name="initializationSettings">The initialization settings.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="initializationSettings"/> is null.</exception>
        void CreateUpdateConfigurationFile(LocalConfigurationFileInitializationSettings initializationSettings);

        /// <summary>
        /// Synchronously creates new workflow repository. This is a blocking call.
        /// If the repository already exists, it will be recreated (all the data will be lost).
        /// </summary>
        /// <param name="repositoryConnector">The repository connector to use.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="repositoryConnector" /> is null.</exception>
        void CreateWorkflowRepository(DbConnector repositoryConnector);

        /// <summary>
        /// Creates new workflow repository.
        /// If the repository already exists, it will be recreated (all the data will be lost).
        /// </summary>
        /// <param name="repositoryConnector">The repository connector to use.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="repositoryConnector" /> is null.</exception>
        Task CreateWorkflowRepositoryAsync(DbConnector repositoryConnector);

        /// <summary>
        /// Deserializes the workflow repository from the specified file.
        /// </summary>
        /// <param name="filePath">The path to the file to deserialize from.</param>
        /// <param name="repositoryConnector">The repository connector to use.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="repositoryConnector" /> is null.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="filePath" /> is null or empty.</exception>
        /// <exception cref="System.IO.FileNotFoundException"><paramref name="filePath" /> does not point at existing file.</exception>
        void DeserializeRepositoryFromFile(string filePath, DbConnector repositoryConnector);

        /// <summary>
        /// Deserializes the workflow repository from the specified file.
        /// </summary>
        /// <param name="filePath">The path to the file to deserialize from.</param>
        /// <param name="repositoryConnector">The repository connector to use.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="repositoryConnector" /> is null.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="filePath" /> is null or empty.</exception>
        /// <exception cref="System.IO.FileNotFoundException"><paramref name="filePath" /> does not point at existing file.</exception>
        Task DeserializeRepositoryFromFileAsync(string filePath, DbConnector repositoryConnector);

        /// <summary>
        /// Synchronously gets the settings stored in the local configuration file. This is a blocking call.
        /// </summary>
        /// <returns>Locally-stored settings (may be <c>null</c>).</returns>
        IWorkflowEngineSettings GetLocallyStoredSettings();

        /// <summary>
        /// Determines whether the local configuration settings file exists and is accessible.
        /// </summary>
        /// <returns><c>true</c> if local configuration file exists and is accessible, <c>false</c> if it does not exist or is not accessible.</returns>
        bool LocalConfigurationSettingsFileExists();

        /// <summary>
        /// Synchronously serializes the workflow repository to the specified file. This is a blocking call.
        /// </summary>
        /// <param name="filePath">The path to the file to serialize to.</param>
        /// <param name="repositoryConnector">The repository connector to use.</param>
        /// <param name="serializations">Combination of settings specifying the data-serializations the user desires.</param>
        /// <param name="maxNumberOfEntriesPerRepository">Max number of entries to include per repository serialized.</param>        
        /// <exception cref="System.ArgumentNullException"><paramref name="repositoryConnector" /> is null.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="filePath" /> is null or empty.</exception>
        void SerializeRepositoryToFile(string filePath, DbConnector repositoryConnector, RepositorySerializations serializations, int maxNumberOfEntriesPerRepository);

        /// <summary>
        /// Serializes the workflow repository to the specified file.
        /// </summary>
        /// <param name="filePath">The path to the file to serialize to.</param>
        /// <param name="repositoryConnector">The repository connector to use.</param>
        /// <param name="serializations">Combination of settings specifying the data-serializations the user desires.</param>
        /// <param name="maxNumberOfEntriesPerRepository">Max number of entries to include per repository serialized.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="repositoryConnector" /> is null.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="filePath" /> is null or empty.</exception>
        Task SerializeRepositoryToFileAsync(string filePath, DbConnector repositoryConnector, RepositorySerializations serializations, int maxNumberOfEntriesPerRepository);

        /// <summary>
        /// Synchronously configures the local server as a task instance broker. This is a blocking call.
        /// This operation will update the local configuration file such that the broker creation date is the same as
        /// the creation date of the repository (so that it remains unique).
        /// </summary>
        /// <param name="initializationSettings">Settings to use to configure the broker executable.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="initializationSettings" /> is null.</exception> 
        /// <exception cref="System.ArgumentException">Task instance broker name in the settings is invalid (as per engine naming rules).</exception>
        /// <exception cref="System.OperationCanceledException">There is an existing programmatically undeletable local server role.</exception>
        void SetupLocalServerAsBroker(BrokerInstanceInitializationSettings initializationSettings);

        /// <summary>
        /// Configures the local server as a task instance broker.
        /// This operation will update the local configuration file such that the broker creation date is the same as
        /// the creation date of the repository (so that it remains unique).
        /// </summary>
        /// <param name="initializationSettings">Settings to use to configure the broker executable.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="initializationSettings" /> is null.</exception>        
        /// <exception cref="System.ArgumentException">Task instance broker name in the settings is invalid (as per engine naming rules).</exception>
        /// <exception cref="System.OperationCanceledException">There is an existing programmatically undeletable local server role.</exception>
        Task SetupLocalServerAsBrokerAsync(BrokerInstanceInitializationSettings initializationSettings);

        /// <summary>
        /// Synchronously configures the local server as a Workflow processing server. This is a blocking call.
        /// This operation will update the local configuration file such that the processing server creation date is the same as
        /// the creation date of the repository (so that it remains unique).
        /// </summary>
        /// <param name="initializationSettings">Settings to use to configure the workflow processing server.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="initializationSettings" /> is null.</exception>
        /// <exception cref="System.ArgumentException">Workflow processing server name in the settings is invalid (as per engine naming rules).</exception>
        /// <exception cref="System.OperationCanceledException">There is an existing programmatically undeletable local server role.</exception>
        void SetupLocalServerAsProcessingServer(LocalServerProcessingInitializationSettings initializationSettings);

        /// <summary>
        /// Configures the local server as a Workflow processing server. This operation will update the local configuration file such
        /// that the processing server creation date is the same as the creation date of the repository (so that it remains unique).
        /// </summary>
        /// <param name="initializationSettings">Settings to use to configure the workflow processing server.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="initializationSettings" /> is null.</exception>        
        /// <exception cref="System.ArgumentException">Workflow processing server name in the settings is invalid (as per engine naming rules).</exception>
        /// <exception cref="System.OperationCanceledException">There is an existing programmatically undeletable local server role.</exception>
        Task SetupLocalServerAsProcessingServerAsync(LocalServerProcessingInitializationSettings initializationSettings);

        /// <summary>
        /// Synchronously tests for the existence of the repository at the target location of the specified connector.
        /// This is a blocking call.
        /// </summary>
        /// <param name="repositoryConnector">Repository connection information.</param>
        /// <returns>Information regarding the nature of existence of the repository at the specified location. If no
        /// exceptions were thrown at the time of execution, the returned information will be complete.</returns>
        /// <exception cref="System.ArgumentNullException"> <paramref name="repositoryConnector" /> is null.</exception>
        RepositoryTestResult WorkflowRepositoryExists(DbConnector repositoryConnector);

        /// <summary>
        /// Tests for the existence of the repository at the target location of the specified connector.
        /// </summary>
        /// <param name="repositoryConnector">Repository connection information.</param>
        /// <returns>Information regarding the nature of existence of the repository at the specified location. If no
        /// exceptions were thrown at the time of execution, the returned information will be complete.</returns>
        /// <exception cref="System.ArgumentNullException"> <paramref name="repositoryConnector" /> is null.</exception>
        Task<RepositoryTestResult> WorkflowRepositoryExistsAsync(DbConnector repositoryConnector);
    }
}
