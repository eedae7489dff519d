using System;
using System.IO;
using System.Linq;
using EdaIntegrationContract;
using EdaIntegrationContract.Case;
using EdaIntegrationContract.Exceptions;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Windows;
using IXVARO.Eda;
using IXVARO.Eda.Models.Management;
using IXVARO.EdaData.Management;

namespace Ixvaro.EdaIntegration.Case
{
    /// <summary>
    /// Factory for creating a <see cref="EdaIntegrationContract.Case.ICase">Case</see>.
    /// </summary>
    /// <remarks>The CaseManager is how you will get a <see cref="EdaIntegrationContract.Case.ICase">Case</see> interface
    /// to work with. A Case will provide access to each of the underlying Managers and services EDA provides functionality for.</remarks>
    internal class CaseManager : ICaseManager
    {
        private readonly ApiEnvironment apiEnvironment;
        private readonly IProcessingTypeCaseInitializer _processingTypeCaseInitializer;

        internal CaseManager(ApiEnvironment environment, IProcessingTypeCaseInitializer processingTypeCaseInitializer)
        {
            apiEnvironment = environment;
            _processingTypeCaseInitializer = processingTypeCaseInitializer;
        }

        /// <summary>
        /// Retrieve a collection of all non-IXVARO, non-EDA cases.
        /// </summary>
        /// <returns>Returns a list of non-IXVARO, non-EDA cases</returns>
        public System.Collections.Generic.IEnumerable<EdaIntegrationContract.Case.ICaseListing> All()
        {
            return apiEnvironment.EdaEnvironment.CaseListings.GetActiveCaseListings(false).Select(x => new CaseListing(x)).ToList();
        }
        
        /// <summary>
        /// Retrieve a collection of all IXVARO cases.
        /// </summary>
        /// <returns>Returns a list of IXVARO cases</returns>
        internal System.Collections.Generic.IEnumerable<EdaIntegrationContract.Case.ICaseListing> AllIxvaroCases()
        {
            return apiEnvironment.EdaEnvironment.CaseListings.GetActiveCaseListings(true).Select(x => new CaseListing(x)).ToList();
        }

        /// <summary>
        /// Determines if a case with the name provided exists.
        /// </summary>
        /// <remarks>This method is used to determine if a case with the name provided exists. While this check is performed in the
        /// create method, this method is being provided for consumers of the API wishing to check that a proposed name is permissible.</remarks>
        /// <param name="caseName">The name of the case to check for existence.</param>
        /// <returns>Returns true if the case name exists, false otherwise</returns>
        public bool CaseExistsByName(string caseName)
        {
            return apiEnvironment.EdaEnvironment.CaseListings.CaseExistsByName(caseName);
        }

        /// <summary>
        /// Creates and returns a new case.
        /// </summary>
        /// <remarks>This method is used to create a new case.</remarks>
        /// <param name="caseName">The name of the case to be created.</param>
        /// <param name="caseDirectory">The directory where the case is to be created.</param>
        /// <param name="client">The name of the client.</param>
        /// <param name="description">The description of the case</param>
        /// <param name="applyDefaultFileTypeFilters">True indicates apply default file type filters to the new case</param>
        /// <returns>Returns the case that is created</returns>
        public EdaIntegrationContract.Case.ICase Create(string caseName, string caseDirectory = "", string client = "", string description = "", bool applyDefaultFileTypeFilters = false, string databaseConnectionString = "", Guid? caseId = null)
        {
            // With no directory given, the case goes under the default case directory in a folder
            // named from the file-safe case name; a given directory only has its trailing
            // backslash removed.
            var homeDir = string.IsNullOrWhiteSpace(caseDirectory) ? Path.Combine(apiEnvironment.EdaEnvironment.Management.DefaultCaseDirectory, caseName.ToSafeWindowsFileName("_")) : caseDirectory.StripBackslash();
            var createOptions = new CaseCreateOptions(caseId)
            {
                Name = Case.ValidateName(caseName),
                HomeDirectory = homeDir,
                ApplyDefaultFileTypeFilters = applyDefaultFileTypeFilters,
                Properties = new CaseProperties
                {
                    ExcludedIndexFields = apiEnvironment.EdaEnvironment.SharedProperties.DefaultExcludedIndexFields,
                    ProcessingType = apiEnvironment.ProcessingType.ToEdaProcessingType(),
                    LanguageRecognitionEnabled = apiEnvironment.ProcessingType == CaseProcessingType.DalveVan,
                    DuplicatePrioritizationEnabled = apiEnvironment.ProcessingType == CaseProcessingType.DalveVan,
                    IndexingEnabled = apiEnvironment.ProcessingType == CaseProcessingType.DalveVan,
                    FileTypeFilteringEnabled = apiEnvironment.ProcessingType == CaseProcessingType.DalveVan,
                    ExceptionsForConditionalAnalysis = apiEnvironment.ProcessingType == CaseProcessingType.DalveVan,
                    ProcessingSessionsEnabled = apiEnvironment.ProcessingType == CaseProcessingType.Eda
                }
            };

            // The initializer may adjust the options, so validation runs after it to check the
            // final values.
            _processingTypeCaseInitializer.PrepareForCaseCreation(createOptions);

            ValidateForCreate(createOptions);

            // The database name is built from the raw name, not the truncated validated one;
            // DalveVan cases add "-EDA", e.g. "Smith v Jones" becomes "Smith v Jones-EDA" if no
            // characters are replaced.
            var dbName = caseName.ToSafeWindowsFileName("_");
            if (apiEnvironment.ProcessingType == CaseProcessingType.DalveVan)
            {
                dbName += "-EDA";
            }
            var dbConnector = CreateCaseConnector(dbName, databaseConnectionString);

            IXVARO.Eda.Models.IEdaCase edaCase = null;

            try
            {
                edaCase = apiEnvironment.EdaEnvironment.Management.CreateCase(dbConnector, createOptions);
            }
            catch (SchemaMigrationException e)
            {
                // An existing database with that name shows up as a schema state mismatch and is
                // reported as a duplicate case name.
                if (e.Message.Contains("expected CreateRequired, but found UpToDate"))
                {
                    throw new EdaApiException($"A case with the name [{createOptions.Name}] already exists. Please choose a different case name.");
                }

                throw;
            }

            // The case must be attached to the listings before the Case wrapper is built, because
            // the wrapper reads the stored listing.
            var caseListing = SaveCaseListing(edaCase, description, client);
            var apiCase = new Case(apiEnvironment, caseListing);
            // Settings file is written from the saved listing, so it holds the listing's stored
            // values.
            apiCase.SaveCaseIni();

            _processingTypeCaseInitializer.ApplyPostCreationChanges(apiCase, createOptions);
            
            return apiCase;
        }

        /// <summary>
        /// Delete an existing case
        /// </summary>
        /// <param name="caseId">The Id of the case to be deleted</param>
        /// <param name="removeHomeDirectory">When true will attempt to remove the case home directory. Will default to true</param>
        public void Delete(Guid caseId, bool removeHomeDirectory = true)
        {
            apiEnvironment.EdaEnvironment.Management.DeleteCase(caseId.ToString(), removeHomeDirectory);
        }

        /// <summary>
        /// Open an existing case by identifier
        /// </summary>
        /// <param name="caseId">The unique identifier representing the case</param>
        /// <param name="runMigrations">Set to true to run any database migrations required, false otherswise</param>
        /// <returns>Returns a case</returns>
        public EdaIntegrationContract.Case.ICase OpenCaseById(Guid caseId, bool runMigrations = false)
        {
            // Lookup excludes non-TI cases; those are opened only by OpenCaseByNameNonTI.
            var caseListing = apiEnvironment.EdaEnvironment.CaseListings.GetCaseListingWithoutNonTICasesByUuid(caseId.ToString());
            if (caseListing == null)
            {
                throw new EdaApiException("A case with the specified Id does not exist - [" + caseId.ToString() +"]");
            }

            try
            {
                // Migration and program-version exceptions come from the constructor opening the
                // case, and are rewrapped here as contract exceptions.
                return new Case(apiEnvironment, caseListing, runMigrations);
            }
            catch (IXVARO.Eda.MigrationsRequiredException e)
            {
                throw new EdaIntegrationContract.MigrationsRequiredException("Case migrations are required to be run before this case can be opened.", e);
            }
            catch (IXVARO.Eda.ProgramUpdateRequiredException e)
            {
                throw new EdaIntegrationContract.ProgramUpdateRequiredException("This case was created/opened by a newer version of the program. That version, or higher, must be installed on this machine before opening this case.", e);
            }
        }

        /// <summary>
        /// Open an existing case by name
        /// </summary>
        /// <param name="caseName">The name of the case, unique to the entire EDA installation</param>
        /// <param name="runMigrations">Set to true to run any database migrations required, false otherswise</param>
        /// <returns>Returns a case</returns>
        public EdaIntegrationContract.Case.ICase OpenCaseByName(string caseName, bool runMigrations = false)
        {
            var name = Case.ValidateName(caseName);
            var caseListing = apiEnvironment.EdaEnvironment.CaseListings.GetCaseListingWithoutNonTICasesByName(name);
            if (caseListing == null)
            {
                throw new EdaApiException("A case with the specified name does not exist - " + name);
            }

            try
            {
                return new Case(apiEnvironment, caseListing, runMigrations);
            }
            catch (IXVARO.Eda.MigrationsRequiredException e)
            {
                throw new EdaIntegrationContract.MigrationsRequiredException("Case migrations are required to be run before this case can be opened.", e);
            }
            catch (IXVARO.Eda.ProgramUpdateRequiredException e)
            {
                throw new EdaIntegrationContract.ProgramUpdateRequiredException("This case was created/opened by a newer version of the program. That version, or higher, must be installed on this machine before opening this case.", e);
            }
        }

        /// <summary>
        /// Open new and existing non-IXVARO cases by name
        /// </summary>
        /// <param name="caseName">The name of the case, unique to the entire EDA installation</param>
        /// <param name="runMigrations">Set to true to run any database migrations required, false otherswise</param>
        /// <returns>Returns a case</returns>
        public EdaIntegrationContract.Case.ICase OpenCaseByNameNonTI(string caseName, bool runMigrations = true)
        {
            var name = Case.ValidateName(caseName);
            var caseListing = apiEnvironment.EdaEnvironment.CaseListings.GetCaseListingNonTICasesOnlyByName(name);
            if (caseListing == null)
            {
                throw new EdaApiException("A case with the specified name does not exist - " + name);
            }

            try
            {
                return new Case(apiEnvironment, caseListing, runMigrations);
            }
            catch (IXVARO.Eda.MigrationsRequiredException e)
            {
                throw new EdaIntegrationContract.MigrationsRequiredException("Case migrations are required to be run before this case can be opened.", e);
            }
            catch (IXVARO.Eda.ProgramUpdateRequiredException e)
            {
                throw new EdaIntegrationContract.ProgramUpdateRequiredException("This case was created/opened by a newer version of the program. That version, or higher, must be installed on this machine before opening this case.", e);
            }
        }

        /// <summary>
        /// Update a case's settings
        /// </summary>
        /// <param name="theCase">The case who's settings are to be updated</param>
        public void Update(EdaIntegrationContract.Case.ICase theCase)
        {
            // A client is assigned first so its id, or null, can be stored together with the other
            // settings.
            int? newClientId = apiEnvironment.EdaEnvironment.CaseListings.AssignNewClientToCase(theCase.Id.ToString(), theCase.Client);
            apiEnvironment.EdaEnvironment.CaseListings.UpdateCaseListingSettings(theCase.Id.ToString(), theCase.Description, theCase.Client, newClientId, theCase.IsActive);
        }

        private DbConnector CreateCaseConnector(string dbName, string databaseConnectionString)
        {
            if (!string.IsNullOrWhiteSpace(databaseConnectionString))
            {
                // A supplied connection string keeps its server and credentials, but its database
                // is replaced by the case database name when that is not blank.
                var regex = DbConnector.Parse(databaseConnectionString);
                regex.Database = string.IsNullOrWhiteSpace(dbName) ? regex.Database : dbName;
                return regex;
            }
            else
            {
                // Without a connection string, the case database uses the server and credentials
                // of the environment's own connection.
                return new DbConnector(apiEnvironment.EdaEnvironment.UnderlyingDbConn.Server, dbName, apiEnvironment.EdaEnvironment.UnderlyingDbConn.Login, apiEnvironment.EdaEnvironment.UnderlyingDbConn.Password, apiEnvironment.EdaEnvironment.UnderlyingDbConn.UseWindowsAuthentication);
            }
        }

        private EdaCaseListing SaveCaseListing(IXVARO.Eda.Models.IEdaCase edaCase, string description, string client)
        {
            apiEnvironment.EdaEnvironment.CaseListings.AttachCase(edaCase, description, client, "", true);
            return apiEnvironment.EdaEnvironment.CaseListings.GetCaseListingByUuid(edaCase.Properties.Uuid);
        }

        private void ValidateForCreate(CaseCreateOptions options)
        {
            if (apiEnvironment.EdaEnvironment.CaseListings.CaseExistsByName(options.Name))
            {
                throw new EdaApiException($"A case with the name [{options.Name}] already exists. Please choose a different case name.");
            }

            // Checked before the root because Path.GetPathRoot needs a usable path.
            if (string.IsNullOrWhiteSpace(options.HomeDirectory) || !options.HomeDirectory.IsSafeWindowsPath())
            {
                throw new ArgumentException("A valid path is required for the case directory: " + options.HomeDirectory);
            }

            // this gets root of either drive c:\ or unc \\myserver\myshare depending on the value pass in
            var root = Path.GetPathRoot(options.HomeDirectory);
            // Only the drive or share root has to exist; the case folder itself can be missing.
            if (string.IsNullOrWhiteSpace(root) || !Directory.Exists(root))
            {
                throw new ArgumentException("A valid path is required for the case directory: " + root);
            }
        }
    }
}
