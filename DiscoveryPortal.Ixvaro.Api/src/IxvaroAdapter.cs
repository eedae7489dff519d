/*
 * Connects the portal to IXVARO case libraries and case databases. It lists, tests and opens
 * cases, and reads their fields, tags, virtual folders and documents. It also creates, stores and
 * runs exports through an export repository. Most methods that take a case configuration path pass
 * it to GetIxvaroCase, which appends project.ini and reuses one cached case object while the path
 * stays under that case's home directory. StartNewExport stores an export and records which files
 * each document has, and GetExportDocuments then writes files into numbered Batch folders and
 * builds per-document metadata, keeping the current batch folder and its fill count in instance
 * fields between calls. Case and folder ids are MD5-based Guids of paths or names, so the same
 * input always gives the same id.
 */
namespace DiscoveryPortal.Ixvaro.Api
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using DiscoveryPortal.Ixvaro.Document;
    using DiscoveryPortal.Ixvaro.Fields;
    using VELMELIA.Logging;
    using IXVARO.EdaCommon.Encryption;
    using IXVARO.IxvaroInterop;
    using IXVARO.IxvaroInterop.Configuration;
    using IXVARO.IxvaroInterop.Document;
    using IXVARO.IxvaroInterop.Files;
    using IXVARO.IxvaroInterop.Fields;
    using Microsoft.Data.SqlClient;
    using VELMELIA.GenUtils.Sql;
    using IxvaroCase = DiscoveryPortal.Ixvaro.IxvaroCase;
    using DiscoveryPortal.Common;

    /// <summary>
    /// Interfaces with the IXVARO libraries.
    /// </summary>
    public class IxvaroAdapter
    {
        /// <summary>
        /// The configuration file name a case path ends with. AppendIniFile adds it and GetCaseId
        /// removes it, so a case directory and its ini path resolve to the same case.
        /// </summary>
        private const string IniFileName = "project.ini";
        /// <summary>
        /// Portal-side name of the begin-document field. ValidateIdentityFieldUniqueness swaps it
        /// for BegDocActual, the column name its tblDoc query uses.
        /// </summary>
        private const string BegDocImplemented = "BegDocNum";
        private const string BegDocActual = "BegDoc#";
        /// <summary>
        /// Name of a tag field that GetTagFields, GetTags and GetSystemFields leave out of their
        /// results. GetIdentityFieldValue also uses it as a switch label for the tblDoc column of
        /// the same name.
        /// </summary>
        private const string HiddenTextTagName = "HiddenText";
        /// <summary>
        /// Used only to probe a database: TestConfiguration reads the Active value of the first
        /// TblCases row. An empty table and a false value both count as an invalid configuration.
        /// </summary>
        private const string TestQuery = "SELECT TOP 1 [Active] FROM [dbo].[TblCases]";
        /// <summary>
        /// Lists the cases registered in the database. Only rows whose DataEngine column is 4 are
        /// returned, in CaseID order, and ParseCaseData reads the two selected columns by name.
        /// </summary>
        private const string GetCasesQuery = "SELECT [CaseDir], [CaseName] FROM [dbo].[TblCases] WHERE [DataEngine] = 4 ORDER BY [CaseID]";
        /// <summary>
        /// The {0} placeholder takes the bracketed identity column name. COUNT ignores NULLs, so
        /// the two counts compare only non-null values. ValidateIdentityFieldUniqueness can append
        /// a tag WHERE clause after the FROM line.
        /// </summary>
        private const string GetIdentityCountsQuery = "SELECT COUNT([{0}]) AS AllIdentityCount, COUNT(DISTINCT [{0}]) AS UniqueIdentityCount\r\n                                                        FROM [dbo].[tblDoc]";
        /// <summary>
        /// Returns the label of the import session a document was loaded in; {0} takes the numeric
        /// document id.
        /// </summary>
        private const string GetImportSetQuery = "SELECT [Label] FROM [dbo].[ImportSessions] WHERE [Id] = (SELECT [ImportSetId] FROM [dbo].[tblDoc] WHERE [Id] = {0})";
        /// <summary>
        /// The column order here is the ordinal order ParseFieldsNotInDocumentQueryResult reads,
        /// from ID at 0 to _PS_OLEX at 12, so adding or moving a column needs the parser changed in
        /// step. {0} takes a comma-separated id list.
        /// </summary>
        private const string GetMissingFieldsQuery = "SELECT [ID], [EndDoc#], [PgCount], [_FTIndex], [HiddenText], [Placeholder_Name], [_PS_ARCX], [_PS_ATTX], [_PS_DIGESTX], [_PS_EMBEDX], [_PS_MDX], [_PS_NATIVEX], [_PS_OLEX] FROM [dbo].[tblDoc] WHERE [ID] IN ({0})";
        /// <summary>
        /// Run by UpdateExtendedProps before a document read that failed with SqlNullValueException
        /// is tried again; it turns every NULL Value into an empty string.
        /// </summary>
        private const string UpdateTblExtendedPropsQuery = "UPDATE [dbo].[tblExtendedProps] SET [Value] = '' WHERE [Value] IS NULL";
        /// <summary>
        /// Prefix of the system field ids built by GetSystemFields; GetIdentityFieldValue strips it
        /// to get back the bare field name.
        /// </summary>
        private const string IxvaroFieldIdPrefix = "IxvaroExportDocument.";

        /// <summary>
        /// Store for export definitions. GetExport, MarkAsExported, StartNewExport and the reset
        /// methods read and write exports only through it.
        /// </summary>
        private readonly IIxvaroExportRepository ixvaroExportRepository;
        /// <summary>
        /// Entry point to the IXVARO case manager, used to open cases and to load case
        /// configurations that carry the case database connection string.
        /// </summary>
        private readonly IxvaroIntegration ixvaroIntegration;
        private readonly Encryptor encryptor;
        /// <summary>
        /// The single case object kept between calls. GetIxvaroCase returns it for any
        /// configuration path under its home directory and replaces it whenever another case is
        /// opened.
        /// </summary>
        private IXVARO.IxvaroInterop.IxvaroCase cachedIxvaroCase;

        /// <summary>
        /// Key is the home directory the map was built for. Value maps each virtual folder id, an
        /// MD5-based Guid, to its backslash-separated folder path. GetVirtualRootFolder rebuilds it
        /// when the case changes, and GetVirtualFolderChildren reads it.
        /// </summary>
        private KeyValuePair<string, IReadOnlyDictionary<Guid, string>> virtualDirectoryPathIds;
        /// <summary>
        /// Number of documents placed in the current batch folder since it was created. It is kept
        /// across GetExportDocuments calls, so one batch can span several calls on the same
        /// adapter.
        /// </summary>
        private int currentBatchIndex;
        /// <summary>
        /// Current batch folder for exported files. An empty path means none has been created yet;
        /// GetExportDocuments checks for that before creating the next free Batch folder.
        /// </summary>
        private DirectoryPath destinationBatchPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="IxvaroAdapter"/> class.
        /// </summary>
        /// <param name="ixvaroExportRepository">An object for interacting with the store for IXVARO exports.</param>
        public IxvaroAdapter(IIxvaroExportRepository ixvaroExportRepository)
        {
            this.ixvaroExportRepository = ixvaroExportRepository;
            this.ixvaroIntegration = new IxvaroIntegration();
            this.encryptor = new Encryptor();
            // Starting at zero with an empty batch path makes the first GetExportDocuments call on
            // this instance create a new batch folder.
            currentBatchIndex = 0;
            destinationBatchPath = new DirectoryPath(string.Empty);
        }

        /// <summary>
        /// Builds a SQL Server connection string with a 10-second connect timeout. With Windows
        /// authentication, integrated security is used and userId and password are ignored;
        /// otherwise they are set as the SQL login.
        /// </summary>
        public static string GetDatabaseConnectionString(string server, string database, bool useWindowsAuthentication, string userId, string password)
        {
            var connectionString = new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = database,
                ConnectTimeout = 10,
            };

            if (useWindowsAuthentication)
            {
                connectionString.IntegratedSecurity = true;
            }
            else
            {
                connectionString.UserID = userId;
                connectionString.Password = password;
            }

            return connectionString.ConnectionString;
        }

        /// <summary>
        /// Extended field ids are the field name with an "Extended." prefix, so "Custodian" becomes
        /// "Extended.Custodian". GetExtendedFieldsData and GetExtendedIxvaroField both build ids
        /// here, so the ids they produce match.
        /// </summary>
        private static DiscoveryPortal.Ixvaro.Fields.IxvaroFieldId GetExtendedFieldId(string fieldName)
        {
            return new DiscoveryPortal.Ixvaro.Fields.IxvaroFieldId("Extended." + fieldName);
        }

        /// <summary>
        /// Reduces a configuration path to its directory and hashes that string into the case id.
        /// "C:\Cases\A\project.ini" gives "C:\Cases\A" through GetDirectoryName, and "C:\Cases\A\"
        /// gives the same string by trimming separators, so both yield one id. The string is hashed
        /// as is, so a change in letter case or separator gives a different id.
        /// </summary>
        internal static IxvaroCaseId GetCaseId(string caseConfigurationPath)
        {
            string withoutIni = caseConfigurationPath.EndsWith(IniFileName)
                ? System.IO.Path.GetDirectoryName(caseConfigurationPath)
                : caseConfigurationPath.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

            // GetDirectoryName can return null, and the empty string is hashed in that case.
            if (withoutIni == null)
            {
                withoutIni = string.Empty;
            }

            return new IxvaroCaseId(GetGuidForString(withoutIni));
        }

        /// <summary>
        /// Builds the database handle from the portal's stored settings. The overload taking a
        /// CaseConfiguration instead uses the connection string the case library supplies.
        /// </summary>
        internal static VELMELIA.GenUtils.Sql.SqlDatabase GetSqlDatabase(IxvaroConfiguration configuration)
        {
            return new VELMELIA.GenUtils.Sql.SqlDatabase(new VELMELIA.GenUtils.Sql.DbConnector(GetDatabaseConnectionString(configuration.Database.Server, configuration.Database.Database, configuration.Database.UseWindowsAuthentication, configuration.Database.Login, configuration.Database.Password)));
        }

        /// <summary>
        /// Opens no case; it only runs TestQuery against the configured database. Every failure,
        /// connection errors included, is caught and returned as an Invalid result carrying the
        /// exception, so callers never see it thrown.
        /// </summary>
        internal static IxvaroTestResult TestConfiguration(IxvaroConfiguration configuration)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var database = GetSqlDatabase(configuration);

                // WithDatabase is followed by a null-conditional call, so a null builder leaves
                // count null, which the next step treats as false.
                var count = VELMELIA.GenUtils.Sql.QueryStart
                    .WithDatabase(database)?
                    .ReturnsScalar<bool>()
                    .WithText(TestQuery)
                    .Execute();

                // The ?? operator binds tighter than ?:, so this reads (count ?? false) ? Valid :
                // Invalid. No row and a false Active value both give Invalid. The message names
                // the database through the redacted form, so the login and password appear only as
                // asterisks.
                return count ?? false
                    ? IxvaroTestResult.Valid
                    : IxvaroTestResult.Invalid(new DiscoveryPortal.Ixvaro.IxvaroException($"Database '{GenerateRedactedDatabaseConnectionString(configuration.Database)}' does not contain any IXVARO cases."));
            }
            catch (System.Exception exception)
            {
                Log.Error($"Error testing IXVARO configuration: {exception.ToLogMessage()} with config{(configuration?.Database == null ? "<none>" : GenerateRedactedDatabaseConnectionString(configuration.Database))}");
                return IxvaroTestResult.Invalid(exception);
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.TestConfiguration() completed in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Makes a path point at the ini file: "C:\Cases\A" becomes "C:\Cases\A\project.ini", while
        /// a path that already ends in project.ini is returned unchanged. The test is a plain
        /// suffix check on the string.
        /// </summary>
        internal string AppendIniFile(string caseConfigurationPath)
        {
            if (!caseConfigurationPath.EndsWith(IniFileName))
            {
                caseConfigurationPath = System.IO.Path.Combine(caseConfigurationPath, IniFileName);
            }

            return caseConfigurationPath;
        }

        /// <summary>
        /// Returns the portal case and, through the out parameter, the ini path and case name to
        /// keep for it. The inner GetCase works on its own copy of the path, so the ini file name
        /// is appended again here for the configuration.
        /// </summary>
        internal IxvaroCase GetCase(string caseConfigurationPath, out IxvaroCaseConfiguration ixvaroCaseConfiguration)
        {
            var ixvaroCase = GetCase(caseConfigurationPath);
            caseConfigurationPath = AppendIniFile(caseConfigurationPath);
            ixvaroCaseConfiguration = new IxvaroCaseConfiguration
            {
                CaseConfigurationPath = caseConfigurationPath,
                CaseName = ixvaroCase.Name
            };

            return ixvaroCase;
        }

        /// <summary>
        /// Opens the case, or reuses the cached one, and maps it to the portal model. A missing ini
        /// file and any exception both return null. The exception is only logged: at Warning
        /// without details and at Debug with them.
        /// </summary>
        internal IxvaroCase GetCase(
            string caseConfigurationPath)
        {
            IXVARO.IxvaroInterop.IxvaroCase ixvaroCase = null;

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // The ref argument comes back with project.ini appended, and that form is what
                // GetCaseId receives next. The id therefore depends only on the case directory,
                // the same input ParseCaseData hashes for listed cases.
                ixvaroCase = GetIxvaroCase(checkCaseFileExistence: true, caseConfigurationPath: ref caseConfigurationPath);

                if (ixvaroCase == null)
                {
                    return null;
                }

                var caseId = GetCaseId(caseConfigurationPath);

                return new IxvaroCase
                {
                    CaseDirectory = ixvaroCase.HomeDirectory,
                    CaseId = caseId,
                    Name = ixvaroCase.Properties["CaseName"],
                };
            }
            catch (System.Exception exception)
            {
                Log.Warning($"Could not open the IXVARO case with configuration path: '{caseConfigurationPath}'.");
                Log.Debug($"Exception thrown opening IXVARO case with configuration path: '{caseConfigurationPath}'. Elapsed time: {stopwatch.ElapsedMilliseconds}ms. Exception: {exception.ToLogMessage()}");
                return null;
            }
            finally
            {
                // Elapsed time is logged here only when a case object was obtained; a failure logs
                // its own timing in the catch block.
                if (ixvaroCase != null)
                {
                    Log.Debug($"IxvaroAdapter.GetCase() completed for caseConfigurationPath '{caseConfigurationPath}' in {stopwatch.ElapsedMilliseconds}ms.");
                }
            }
        }

        /// <summary>
        /// Lists the cases from the configured database. Unlike TestConfiguration there is no
        /// catch, so connection and query errors reach the caller while the timing log still runs.
        /// </summary>
        internal IReadOnlyCollection<IxvaroCase> GetCases(IxvaroConfiguration configuration)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var database = GetSqlDatabase(configuration);

                return VELMELIA.GenUtils.Sql.QueryStart
                    .WithDatabase(database)
                    .ReturnsCollection(ParseCaseData)
                    .WithText(GetCasesQuery)
                    .Execute()
                    .ToList();
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.GetCases() completed in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Maps case access to a status without throwing. GetIxvaroCase returns the cached case
        /// before it checks the file, so for the cached case's directory the status is Ok without
        /// any file check.
        /// </summary>
        internal IxvaroCaseStatus GetCaseStatus(string caseConfigurationPath)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // CaseFileNotFound means the ini file is missing. UnknownException means opening
                // the case threw.
                var status = GetIxvaroCase(checkCaseFileExistence: true, caseConfigurationPath: ref caseConfigurationPath) == null
                    ? IxvaroDatabaseStatus.CaseFileNotFound
                    : IxvaroDatabaseStatus.Ok;

                return new IxvaroCaseStatus
                {
                    DatabaseStatus = status,
                };
            }
            catch (Exception exception)
            {
                return new IxvaroCaseStatus
                {
                    DatabaseStatus = IxvaroDatabaseStatus.UnknownException,
                    Exception = exception,
                };
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.GetCaseStatus() completed for caseConfigurationPath '{caseConfigurationPath}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Delegates to the Encryptor created in the constructor; errors it raises are not caught
        /// here.
        /// </summary>
        internal string GetDecryptedString(string encryptedString)
        {
            return encryptor.Decrypt(encryptedString);
        }

        /// <summary>
        /// Builds one definition per document that is both in selectedDocuments and in the export's
        /// DocumentIds. A top-level document gets its own id as FamilyId, and an attachment gets
        /// its parent's id. Errors are logged with the export id and rethrown.
        /// </summary>
        internal IReadOnlyCollection<DiscoveryPortal.Ixvaro.Document.IxvaroDocumentDefinition> GetDocumentDefinitions(
            string caseConfigurationPath,
            IxvaroCaseId ixvaroCaseId,
            IxvaroExport ixvaroExport,
            List<ConcreteIxvaroDocument> selectedDocuments)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var ixvaroCase = GetIxvaroCase(checkCaseFileExistence: false, caseConfigurationPath: ref caseConfigurationPath);
                var definitions = new List<DiscoveryPortal.Ixvaro.Document.IxvaroDocumentDefinition>();

                // Only take documents which we want to export.
                var chosenDocuments = selectedDocuments.Where(d => ixvaroExport.DocumentIds.Contains(d.Id)).ToList();
                foreach (var document in chosenDocuments)
                {
                    DiscoveryPortal.Ixvaro.Document.IxvaroDocumentDefinition definition = null;
                    if (document.IsAttachment)
                    {
                        // The parent is searched for only within chosenDocuments, so an attachment
                        // whose parent was filtered out by DocumentIds gets no definition.
                        var parent = chosenDocuments.FirstOrDefault(d => d.Id == document.AttachmentParentID);
                        if (parent != null)
                        {
                            definition = ToDocumentDefinition(parent, document);
                        }
                    }
                    else
                    {
                        definition = ToDocumentDefinition(document);
                    }

                    if (definition != null)
                    {
                        definitions.Add(definition);
                    }
                }

                return definitions;
            }
            catch (System.Exception exception)
            {
                Log.Error($"IxvaroAdapter.GetDocumentDefinitions() failed with error {exception.ToLogMessage()} for caseConfigurationPath' {caseConfigurationPath}', ixvaroCaseId '{ixvaroCaseId}', and ixvaroExportId '{ixvaroExport.ExportId}'");
                throw;
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.GetDocumentDefinitions() completed for caseConfigurationPath '{caseConfigurationPath}', ixvaroCaseId '{ixvaroCaseId}', and ixvaroExportId '{ixvaroExport.ExportId}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Gets a saved export from the export repository.
        /// </summary>
        /// <param name="ixvaroCaseId">The IXVARO case in which the export exists.</param>
        /// <param name="ixvaroExportId">The unique identifier for the export.</param>
        /// <returns>The export.</returns>
        internal IxvaroExport GetExport(
            IxvaroCaseId ixvaroCaseId,
            IxvaroExportId ixvaroExportId)
        {
            return this.ixvaroExportRepository.GetExportDefinition(ixvaroCaseId, ixvaroExportId);
        }

        /// <summary>
        /// Gets a saved export from the export repository.
        /// </summary>
        /// <param name="ixvaroCaseId">The IXVARO case in which the export exists.</param>
        /// <param name="ixvaroExportId">The unique identifier for the export.</param>
        /// <returns>The export.</returns>
        internal IxvaroExport GetExportDefinition(
            IxvaroCaseId ixvaroCaseId,
            IxvaroExportId ixvaroExportId)
        {
            return this.ixvaroExportRepository.GetExportDefinition(ixvaroCaseId, ixvaroExportId);
        }

        /// <summary>
        /// Gets the next available batch folder in the specified directory.
        /// </summary>
        /// <param name="basePath">The base path where the batch folder will be created.</param>
        /// <param name="baseName">The base name for the batch folder.</param>
        /// <returns>A folder name which is not already in use.</returns>
        internal string GetNextAvailableFolder(string basePath, string baseName)
        {
            var folderIndex = 1;
            string folderPath;
            do
            {
                folderPath = System.IO.Path.Combine(basePath, $"{baseName}{folderIndex}");
                folderIndex++;
            }
            while (System.IO.Directory.Exists(folderPath));

            return folderPath;
        }

        /// <summary>
        /// Writes each selected document's files through the exporter into the current batch folder
        /// and builds its IxvaroExportDocument with calculated, extended and tag field values.
        /// Documents that cannot be built go into unprocessedDocs with a reason. Field data for the
        /// whole list is read up front, in one tblDoc query and one pass over extended fields,
        /// before the per-document loop. The batch folder and its fill count live in instance
        /// fields, so successive calls continue the same folder numbering.
        /// </summary>
        internal IReadOnlyCollection<IxvaroExportDocument> GetExportDocuments(
            IIxvaroExporter ixvaroExporter,
            IxvaroFieldId identityFieldId,
            string caseConfigurationPath,
            IxvaroCaseId ixvaroCaseId,
            IxvaroExport ixvaroExport,
            bool exportNativesAsLinks,
            int batchSize,
            IReadOnlyCollection<IxvaroDocumentId> ignoredDocuments,
            System.Threading.CancellationToken cancellationToken,
            out IList<(IxvaroDocumentId DocumentId, string Reason)> unprocessedDocs,
            List<ConcreteIxvaroDocument> selectedDocuments)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            IList<(IxvaroDocumentId DocumentId, string Reason)> unprocessedDocuments;
            try
            {
                // The list is created first and handed to the out parameter, so entries added
                // later in the loop reach the caller through it.
                unprocessedDocuments = new List<(IxvaroDocumentId DocumentId, string Reason)>();
                unprocessedDocs = unprocessedDocuments;
                // The case configuration supplies the database connection string that
                // GetMissingFields queries.
                var caseConfig = this.ixvaroIntegration.CaseManager.LoadCaseConfiguration(caseConfigurationPath, null);
                // docIds is the export's document id set minus ignoredDocuments, and every
                // ExportFile call receives it.
                var docIds = ixvaroExport.GetDocIds(ignoredDocuments);
                var exportDocuments = new List<IxvaroExportDocument>();
                var ixvaroCase = this.GetIxvaroCase(checkCaseFileExistence: false, caseConfigurationPath: ref caseConfigurationPath);

                var batchDocumentIds = selectedDocuments.Select(b => b.Id).ToList();
                var chosenDocuments = selectedDocuments.Where(d => batchDocumentIds.Contains(d.Id) || batchDocumentIds.Contains(d.AttachmentParentID.GetValueOrDefault(-1))).Distinct().ToList();

                // Extended field names and values are gathered once for the whole list.
                // allExtendedFieldData maps each document id to its field id and value pairs.
                var allExtendedFieldNames = GetExtendedFields(ixvaroCase).Select(f => f.Name).ToList();
                var allExtendedFieldData = IxvaroAdapter.GetAllExtendedFieldData(chosenDocuments, allExtendedFieldNames);
                var allTagFieldNames = GetTagFields(ixvaroCase).Select(f => f.Name).ToList();

                // One query covers all chosen ids. A document with no tblDoc row is absent from
                // this dictionary.
                var missingFieldsById = GetMissingFields(caseConfig, chosenDocuments.Select(d => d.Id));
                var totalExported = 0;
                // The first call on this adapter creates a batch folder under
                // ExportDirectory\ExportId. Later calls keep filling the folder left by the
                // previous call until it reaches batchSize.
                if (destinationBatchPath.OriginalPath == string.Empty)
                {
                    var baseBatchPath = GetNextAvailableFolder(PathUtils.Combine(ixvaroExport.ExportDirectory, ixvaroExport.ExportId), "Batch");
                    destinationBatchPath = new DirectoryPath(baseBatchPath);
                    destinationBatchPath.EnsureExists();
                }

                foreach (var document in selectedDocuments)
                {
                    // The count rises before any check below, so a document that is then skipped
                    // still takes a place in the batch.
                    currentBatchIndex++;

                    // ExportFile runs first for every document. Its return value is added to the
                    // running total that is reported after each built document.
                    totalExported += ixvaroExporter.ExportFile(ixvaroCaseId, caseConfigurationPath, ixvaroExport, exportNativesAsLinks, docIds, destinationBatchPath, document, cancellationToken);

                    // The identity value must be non-empty before the document can be built. This
                    // lookup reads extended fields first, then tblDoc columns, then document
                    // properties.
                    var begDoc = GetIdentityFieldValue(missingFieldsById, allExtendedFieldData, document, identityFieldId);
                    if (begDoc == null || string.IsNullOrEmpty(begDoc.ToString()))
                    {
                        unprocessedDocuments.Add((document.Id, "Cannot upload files for this document to Relativity - Field mapped to BegDoc is NULL."));
                        // Only this document is skipped. The loop goes on with the next one.
                        continue;
                    }

                    var exportableDocument = ixvaroExport.ExportableDocuments.FirstOrDefault(e => (int)e.DocumentId == document.Id);
                    if (exportableDocument == null)
                    {
                        // A document that is not in the export's list is skipped with a reason.
                        unprocessedDocuments.Add((document.Id, "This document is not among the exportable documents of the export."));
                        continue;
                    }

                    // A document without a tblDoc row gets empty field values here.
                    var missingFields = missingFieldsById.ContainsKey(document.Id) ? missingFieldsById[document.Id] : new FieldsNotInIxvaroDocument();

                    var extendedFields = allExtendedFieldData.ContainsKey(document.Id) ? allExtendedFieldData[document.Id] : new List<(IxvaroFieldId, string)>();
                    // Family and range fields are computed against the whole chosenDocuments list,
                    // not only documents already processed, so a parent's attachment list includes
                    // attachments that come later in the loop.
                    var calculatedFields = GetCalculatedIxvaroFields(chosenDocuments, missingFieldsById, allExtendedFieldData, document, identityFieldId);
                    if (calculatedFields == null)
                    {
                        unprocessedDocuments.Add((document.Id, "Could not generate calculated fields for this document."));
                        break;
                    }

                    // Tags values can be mixed between documents, so we need this one for every document
                    var tagFields = GetTagFieldValues(document, allTagFieldNames);
                    var importSetLabel = string.Empty;

                    // For an attachment, the parent is looked up in selectedDocuments and then in
                    // the export's ExportableDocuments. Both stay null for a top-level document or
                    // when the parent is not in the list.
                    var parentDocument = document.IsAttachment
                        ? selectedDocuments.FirstOrDefault(d => d.Id == document.AttachmentParentID)
                        : null;

                    var parentExportableDocument = parentDocument == null
                        ? null : ixvaroExport.ExportableDocuments.FirstOrDefault(e => (int)e.DocumentId == parentDocument.Id);
                    var exportDoc = document.ToIxvaroExportDocument(parentDocument, exportableDocument, parentExportableDocument, missingFields, calculatedFields, extendedFields, tagFields, ixvaroCase, importSetLabel, ixvaroExport.IncludeTextFiles);
                    if (exportDoc == null)
                    {
                        unprocessedDocuments.Add((document.Id, "Could not generate IxvaroExportDocument for this document."));
                        break;
                    }

                    exportDocuments.Add(exportDoc);

                    // The exporter receives the cumulative count returned by ExportFile so far,
                    // after each built document.
                    ixvaroExporter.ReportExportProgress(totalExported);

                    // Once the count reaches batchSize, a fresh folder is created and the count
                    // resets. With batchSize 2, documents one and two go to Batch1, the folder
                    // switches to Batch2 after the second, and the third goes there. The check
                    // runs only after a document is built, and a batchSize of zero or less
                    // switches folders after every built document.
                    if (currentBatchIndex >= batchSize)
                    {
                        var baseBatchPath = GetNextAvailableFolder(PathUtils.Combine(ixvaroExport.ExportDirectory, ixvaroExport.ExportId), "Batch");
                        destinationBatchPath = new DirectoryPath(baseBatchPath);
                        destinationBatchPath.EnsureExists();
                        currentBatchIndex = 0;
                    }
                }

                return exportDocuments;
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.GetExportDocuments() completed in {stopwatch.ElapsedMilliseconds}ms.");

                string docIdsString = ignoredDocuments.Any() ? string.Join(", ", ignoredDocuments) : "<none>";

                Log.Debug($"Parameters: identityFieldId: '{identityFieldId}'; caseConfigurationPath: '{caseConfigurationPath}', ixvaroCaseId: '{ixvaroCaseId}'; ixvaroExportId: '{ixvaroExport.ExportId}'; exportNativesAsLinks: {exportNativesAsLinks}; batchSize: {batchSize}; ignoredDocuments: {docIdsString}");
            }
        }

        /// <summary>
        /// Gets the extended fields in a specific case.
        /// These are the additional fields defined by the user in IXVARO (Changing Field Mapping).
        /// </summary>
        /// <param name="caseConfigurationPath">The configuration file used to open a specific case.</param>
        /// <returns>A collection of the extended fields in the specified case.</returns>
        internal IReadOnlyCollection<DiscoveryPortal.Ixvaro.Fields.IxvaroField> GetExtendedFields(
            string caseConfigurationPath)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var ixvaroCase = this.GetIxvaroCase(checkCaseFileExistence: false, caseConfigurationPath: ref caseConfigurationPath);
                return GetExtendedFields(ixvaroCase);
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.GetExtendedFields() completed for caseConfigurationPath '{caseConfigurationPath}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Returns all documents, or only those with the given tag, optionally narrowed to
        /// batchIds. A failed retrieval in the retry wrappers comes back as null rather than an
        /// empty list.
        /// </summary>
        internal IEnumerable<ConcreteIxvaroDocument> GetSelectedDocuments(
            IXVARO.IxvaroInterop.IxvaroCase ixvaroCase,
            string selectedTagName,
            IList<IxvaroDocumentId> batchIds = null)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // The following logic is from the Discovery case status screen in the IXVARO software.
                var documents = string.IsNullOrWhiteSpace(selectedTagName)
                    ? GetAllDocuments(ixvaroCase)
                    : GetDocsByTagName(ixvaroCase, selectedTagName);

                if (documents == null)
                {
                    return null;
                }

                // batchIds.Contains runs once per document, scanning batchIds each time.
                return batchIds != null
                    ? documents.Where(d => batchIds.Contains(d.Id)).ToList()
                    : documents.ToList();
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.GetSelectedDocuments() completed in {stopwatch.ElapsedMilliseconds}ms.");
                var batchIdsString = batchIds != null && batchIds.Any() ? string.Join(", ", batchIds) : "<none>";

                Log.Debug($"Parameters: ixvaroCase: {ixvaroCase.Properties["CaseName"]}; selectedTagName: {selectedTagName}; batchIds: {batchIdsString}");
            }
        }

        /// <summary>
        /// Like GetSelectedDocuments, but reads one page of up to batchSize documents after the
        /// position given by lastPath and lastDocOrder. includeFamily is passed on to the library
        /// call.
        /// </summary>
        internal IEnumerable<ConcreteIxvaroDocument> GetSelectedDocumentsBatch(
            IXVARO.IxvaroInterop.IxvaroCase ixvaroCase,
            string selectedTagName,
            int batchSize,
            string lastPath,
            int lastDocOrder,
            IList<IxvaroDocumentId> batchIds = null,
            bool includeFamily = true)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // The following logic is from the Discovery case status screen in the IXVARO software.
                var documents = string.IsNullOrWhiteSpace(selectedTagName)
                    ? GetDocBatch(ixvaroCase, batchSize, lastPath, lastDocOrder, includeFamily)
                    : GetDocBatchByTagName(ixvaroCase, selectedTagName, batchSize, lastPath, lastDocOrder, includeFamily);

                if (documents == null)
                {
                    return null;
                }

                return batchIds != null
                    ? documents.Where(d => batchIds.Contains(d.Id)).ToList()
                    : documents.ToList();
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.GetSelectedDocuments() completed in {stopwatch.ElapsedMilliseconds}ms.");
                var batchIdsString = batchIds != null && batchIds.Any() ? string.Join(", ", batchIds) : "<none>";

                Log.Debug($"Parameters: ixvaroCase: {ixvaroCase.Properties["CaseName"]}; selectedTagName: {selectedTagName}; batchIds: {batchIdsString}");
            }
        }

        /// <summary>
        /// Gets the tag fields in a specific case.
        /// </summary>
        /// <param name="caseConfigurationPath">The configuration file used to open a specific case.</param>
        /// <returns>A collection of the tag fields in the specified case.</returns>
        internal IReadOnlyCollection<DiscoveryPortal.Ixvaro.Fields.IxvaroField> GetTagFields(
            string caseConfigurationPath)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var ixvaroCase = this.GetIxvaroCase(checkCaseFileExistence: false, caseConfigurationPath: ref caseConfigurationPath);
                return GetTagFields(ixvaroCase);
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.GetTagFields() completed for caseConfigurationPath '{caseConfigurationPath}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Gets the system fields in a specific case.
        /// </summary>
        /// <param name="caseConfigurationPath">The configuration file used to open a specific case.</param>
        /// <returns>A collection of the system fields in the specified case.</returns>
        internal IReadOnlyCollection<DiscoveryPortal.Ixvaro.Fields.IxvaroField> GetSystemFields(
            string caseConfigurationPath)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var ixvaroCase = this.GetIxvaroCase(checkCaseFileExistence: false, caseConfigurationPath: ref caseConfigurationPath);
                return GetSystemFields(ixvaroCase);
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.GetAllFields() completed for caseConfigurationPath '{caseConfigurationPath}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Gets the tags in a specific case.
        /// </summary>
        /// <param name="caseConfigurationPath">The configuration file used to open a specific case.</param>
        /// <returns>A collection of the tags in the specified case.</returns>
        internal IReadOnlyCollection<IxvaroTag> GetTags(
            string caseConfigurationPath)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var ixvaroCase = this.GetIxvaroCase(checkCaseFileExistence: false, caseConfigurationPath: ref caseConfigurationPath);
                return GetTags(ixvaroCase);
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.GetTags() completed for caseConfigurationPath '{caseConfigurationPath}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Lists the folders directly below a parent in the case's virtual folder tree, which is
        /// built from document folder paths. For the root id it returns first-level names;
        /// otherwise it looks the parent's path up in the map that GetVirtualRootFolder keeps. Any
        /// failure, an unknown parent id included, is logged and gives an empty list.
        /// </summary>
        internal IReadOnlyCollection<IxvaroVirtualFolder> GetVirtualFolderChildren(
            string caseConfigurationPath,
            IxvaroVirtualFolderId parentFolderId)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var folders = new List<IxvaroVirtualFolder>();
                var ixvaroCase = GetIxvaroCase(checkCaseFileExistence: false, caseConfigurationPath: ref caseConfigurationPath);
                // Each entry has a backslash-separated Path; this same list drives the names,
                // document counts and child checks below.
                IList<FolderDocumentCount> allFolders = ixvaroCase.Documents.GetFolderDocumentCounts();

                // Besides giving the root id, this call rebuilds virtualDirectoryPathIds when the
                // case has changed, so it has to run before the map is read.
                var rootFolder = this.GetVirtualRootFolder(ixvaroCase);

                var folderIds = this.virtualDirectoryPathIds.Value;

                if (rootFolder.Id == parentFolderId)
                {
                    // Takes the first component of every path: "Cust1\Mail\Inbox" and
                    // "Cust1\Files" both give "Cust1", which Distinct keeps once.
                    foreach (var folderName in allFolders.Select(p => p.Path.Split(new[] { '\\' }, System.StringSplitOptions.RemoveEmptyEntries).First()).Distinct().ToList())
                    {
                        // Counts the entries whose path equals the folder exactly, so entries in
                        // its subfolders are not included.
                        var documents = allFolders.Count(d => d.Path == folderName);
                        // HasChildren is true when some path continues below this folder; this
                        // comparison ignores case.
                        var hasChildren = allFolders.Any(d => d.Path.StartsWith(folderName + "\\", System.StringComparison.OrdinalIgnoreCase));

                        // The id is the hash of the single-component path, which is the key
                        // GetAllVirtualDirectoryIds stored for it, so a later call can pass it
                        // back as parentFolderId.
                        folders.Add(new IxvaroVirtualFolder
                        {
                            Name = folderName,
                            Id = GetGuidForString(folderName),
                            Documents = documents,
                            HasChildren = hasChildren
                        });
                    }

                    return folders;
                }

                // An id that is missing from the map throws here, and the catch below turns that
                // into an empty list.
                string searchString = folderIds[parentFolderId];

                // For parent path "Cust1\Mail" with paths "Cust1\Mail\Inbox\Old" and
                // "Cust1\Mail\Sent", the text after the parent is split and its first part kept,
                // giving "Inbox" and "Sent".
                var childFolders = allFolders.Select(d => d.Path)
                    .Where(d => d.StartsWith(searchString + "\\") && !d.Equals(searchString, System.StringComparison.OrdinalIgnoreCase))
                    .Select(p => p.Substring(p.IndexOf(searchString, System.StringComparison.OrdinalIgnoreCase) + searchString.Length).Split(new[] { '\\' }, System.StringSplitOptions.RemoveEmptyEntries).First())
                    .Distinct()
                    .ToList();

                foreach (var folderName in childFolders)
                {
                    // Rebuilds the child's full path so its hash matches the map key when the
                    // child is later asked for its own children.
                    var folderPath = searchString + @"\" + folderName;
                    var documents = allFolders.Count(d => d.Path == folderPath);
                    var hasChildren = allFolders.Any(d => d.Path.StartsWith(folderPath + "\\"));
                    folders.Add(new IxvaroVirtualFolder
                    {
                        Name = folderName,
                        Id = GetGuidForString(folderPath),
                        Documents = documents,
                        HasChildren = hasChildren
                    });
                }
                return folders;
            }
            catch (System.Exception exception)
            {
                Log.Error($"Error generating virtual child folders for case with configuration '{caseConfigurationPath}' and parent folder ID: {parentFolderId}. Exception: {exception.ToLogMessage()}");
                return new List<IxvaroVirtualFolder>();
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.GetVirtualFolderChildren() completed for caseConfigurationPath '{caseConfigurationPath}' and parentFolderId '{parentFolderId}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Opens the case and returns its root folder. On any error it logs and returns an empty
        /// folder object instead of throwing.
        /// </summary>
        internal IxvaroVirtualFolder GetVirtualRootFolder(
            string caseConfigurationPath)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var ixvaroCase = this.GetIxvaroCase(checkCaseFileExistence: false, caseConfigurationPath: ref caseConfigurationPath);
                return this.GetVirtualRootFolder(ixvaroCase);
            }
            catch (System.Exception exception)
            {
                Log.Error($"Error generating virtual root folder for case with configuration '{caseConfigurationPath}'. Exception: {exception.ToLogMessage()}");
                return new IxvaroVirtualFolder();
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.GetVirtualRootFolder() completed for caseConfigurationPath '{caseConfigurationPath}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Marks documents as exported in the specified export definition.
        /// </summary>
        /// <param name="ixvaroExportId">The export ID, given by IXVARO software.</param>
        /// <param name="ixvaroCaseId">The case number.</param>
        /// <param name="completedIdNumbers">The documents that have alredy been exported.</param>
        internal void MarkAsExported(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId, IEnumerable<IxvaroDocumentId> completedIdNumbers)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // Reads the stored export, marks the given ids on it and writes the whole export
                // back through the repository.
                var export = this.ixvaroExportRepository.GetExportDefinition(ixvaroCaseId, ixvaroExportId);
                export.MarkDocumentsAsExported(completedIdNumbers);
                this.ixvaroExportRepository.UpdateExport(ixvaroCaseId, export);

            }
            finally
            {
                Log.Debug($"IxvaroAdapter.MarkAsExported() completed for ixvaroCaseId '{ixvaroCaseId}' and ixvaroExportId '{ixvaroExportId}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Opens the case directly through the case manager. Unlike GetIxvaroCase, it neither
        /// appends project.ini nor reads or replaces the cached case.
        /// </summary>
        internal IXVARO.IxvaroInterop.IxvaroCase OpenCase(string caseConfigurationPath)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                return this.ixvaroIntegration.CaseManager.Open(caseConfigurationPath, null);
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.OpenCase() completed for caseConfigurationPath '{caseConfigurationPath}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        internal void RemoveExport(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId)
        {
            this.ixvaroExportRepository.RemoveExport(ixvaroCaseId, ixvaroExportId);
        }

        /// <summary>
        /// Clears every document's exported mark and saves the export. The overload below clears
        /// only the listed ids.
        /// </summary>
        internal void ResetExportedDocuments(IxvaroCaseId ixvaroCaseId, IxvaroExport export)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                export.ResetExportedDocuments();
                this.ixvaroExportRepository.UpdateExport(ixvaroCaseId, export);
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.ResetExportedDocuments() completed for ixvaroCaseId '{ixvaroCaseId}' and ixvaroExportId '{export.ExportId}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        internal void ResetExportedDocuments(
            IxvaroCaseId ixvaroCaseId,
            IxvaroExport export,
            IEnumerable<IxvaroDocumentId> idsToReset)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                export.ResetExportedDocuments(idsToReset);
                this.ixvaroExportRepository.UpdateExport(ixvaroCaseId, export);
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.ResetExportedDocuments() completed for ixvaroCaseId '{ixvaroCaseId}' and ixvaroExportId '{export.ExportId}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Orders the selection by parent id, then non-attachments before attachments. Documents
        /// sharing a parent id are grouped, with the non-attachment first.
        /// </summary>
        internal List<ConcreteIxvaroDocument> GetSelectedDocumentsWithConfig(
            string caseConfigurationPath,
            string tagName)
        {
            var ixvaroCase = this.GetIxvaroCase(checkCaseFileExistence: false, caseConfigurationPath: ref caseConfigurationPath);
            return this.GetSelectedDocuments(ixvaroCase, tagName).OrderBy(d => d.AttachmentParentID).ThenBy(d => d.IsAttachment).ToList();
        }

        /// <summary>
        /// Reads one page and advances the cursor. lastPath and lastDocOrder come from the last
        /// document in the order the library returned, taken before the reordering below, so the
        /// next call continues after this page. An empty page leaves both unchanged.
        /// </summary>
        internal List<ConcreteIxvaroDocument> GetSelectedDocumentsBatchWithConfig(
            string caseConfigurationPath,
            string tagName,
            int batchSize,
            ref string lastPath,
            ref int lastDocOrder,
            bool includeFamily = true)
        {
            var ixvaroCase = this.GetIxvaroCase(checkCaseFileExistence: false, caseConfigurationPath: ref caseConfigurationPath);
            List<ConcreteIxvaroDocument> docBatch = GetSelectedDocumentsBatch(ixvaroCase, tagName, batchSize, lastPath, lastDocOrder, includeFamily: includeFamily).ToList();
            lastPath = docBatch.LastOrDefault()?.RecordPath ?? lastPath;
            lastDocOrder = docBatch.LastOrDefault()?.DocOrder ?? lastDocOrder;
            return docBatch.OrderBy(d => d.AttachmentParentID).ThenBy(d => d.IsAttachment).ToList();
        }

        /// <summary>
        /// Creates and stores a Pending export, then works out which documents have files to export
        /// and which files each one has. countsByFile starts from GetFileCountsByFile's estimates,
        /// and a document's count for a file kind is set to zero when that file is found missing.
        /// When no documents could be read, the stored Pending export is returned without
        /// documents.
        /// </summary>
        internal IxvaroExport StartNewExport(
            IxvaroExportDefinition definition,
            IxvaroExportId ixvaroExportId,
            string caseConfigurationPath,
            List<ConcreteIxvaroDocument> selectedDocuments)
        {
            VELMELIA.Logging.Log.Debug("Starting new export");
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var countsByFile = this.GetFileCountsByFile(definition, caseConfigurationPath, selectedDocuments);

                var ixvaroCase = GetIxvaroCase(checkCaseFileExistence: false, caseConfigurationPath: ref caseConfigurationPath);

                var export = new IxvaroExport
                {
                    ExportDirectory = definition.ExportPath,
                    ExportId = ixvaroExportId,
                    Name = definition.Name,
                    State = ExportState.Pending,
                    IncludeImages = definition.IncludeImages,
                    IncludeNatives = definition.IncludeNatives,
                    IncludeTextFiles = definition.IncludeFullText,
                    TextPriorities = definition.TextPriorities,
                    SelectedTagName = definition.SelectedTagName,
                    IncludeRecordsForTaggedDocumentsTag = definition.IncludeRecordsForTaggedDocumentsTag,
                };

                // The export is stored before any files are checked, so the repository holds it
                // even if the scan below throws.
                this.ixvaroExportRepository.StoreExport(definition.CaseId, export);

                if (countsByFile == null)
                {
                    return export;
                }

                var caseRoot = ixvaroCase.HomeDirectory;
                // Creates ExportPath\ExportId; GetExportDocuments later places its Batch folders
                // inside it.
                new DirectoryPath(PathUtils.Combine(definition.ExportPath, ixvaroExportId)).EnsureExists();
                export.State = ExportState.InProgress;

                // When the caller passes no documents, the same tag-based selection used for the
                // counts is read again and ordered with parents ahead of attachments.
                if (selectedDocuments == null || !selectedDocuments.Any())
                {
                    selectedDocuments = GetSelectedDocuments(ixvaroCase, definition.SelectedTagName).OrderBy(d => d.AttachmentParentID).ThenBy(d => d.IsAttachment).ToList();
                }

                // ids is lazy and is enumerated only after the parallel loop, where it supplies
                // the selection order for DocumentIds.
                var ids = selectedDocuments.Select(doc => (IxvaroDocumentId)doc.Id);

                int metadataCount = 0;
                var currentDocumentIds = new List<IxvaroDocumentId>();
                var currentExportableDocuments = new List<IxvaroExportableDocument>();
                object lockObj = new object();

                // Up to four documents are examined at once. Each iteration builds its own
                // IxvaroExportableDocument, and the shared lists and metadataCount change only
                // under lockObj.
                Parallel.ForEach(selectedDocuments, new ParallelOptions { MaxDegreeOfParallelism = 4 }, document =>
                {
                    var id = document.Id;
                    var currentDocument = new IxvaroExportableDocument
                    {
                        DocumentId = (IxvaroDocumentId)document.Id,
                        EdaId = document.EdaId.GetValueOrDefault(),
                        FileName = document.GetFileName(),
                        AttachmentParentID = document.AttachmentParentID,
                        IsAttachment = document.IsAttachment,
                    };

                    var fileManager = document.Files;

                    // The tag narrows natives only. With IncludeRecordsForTaggedDocumentsTag set,
                    // a document gets its native only if it carries that tag with value true.
                    var currentDocumentIncludeNatives = definition.IncludeNatives;
                    if (currentDocumentIncludeNatives && !string.IsNullOrEmpty(definition.IncludeRecordsForTaggedDocumentsTag))
                    {
                        currentDocumentIncludeNatives = document.Tags.Any(t => t.Name == definition.IncludeRecordsForTaggedDocumentsTag && (t.Value ?? false));
                    }

                    if (currentDocumentIncludeNatives)
                    {
                        // The native count is set to zero only when the library returns a path
                        // whose file is missing; an empty path leaves the estimate from
                        // GetFileCountsByFile in place.
                        var nativeFilePath = ixvaroCase.Documents.GetNativeFilePathForDocument(document);
                        if (!string.IsNullOrEmpty(nativeFilePath))
                        {
                            var nativeFile = new FilePath(nativeFilePath);
                            if (nativeFile.Exists)
                            {
                                currentDocument.AddNativeFilePath(nativeFile);
                            }
                            else
                            {
                                countsByFile[(IxvaroDocumentId)id].NativeFileCount = 0;
                            }
                        }
                    }

                    if (definition.IncludeImages)
                    {
                        // Images are looked for first as one file at the legacy location,
                        // caseRoot\RecordPath\<id as eight digits>.<ImageExt>. Page images are
                        // resolved one by one only when that file is absent.
                        var legacyLocation = new FilePath(GetLegacyImageLocation(document, caseRoot));
                        if (legacyLocation.Exists)
                        {
                            currentDocument.AddImageFilePath(legacyLocation);
                        }
                        else
                        {
                            // Page images are resolved against the TIFF path. With TIFF path
                            // "D:\Case\Img\0001\p1.tif" and page path "Img\0001\p1.tif", trimIndex
                            // becomes the position where that suffix starts, so a later page
                            // "Img\0001\p2.tif" resolves to "D:\Case\Img\0001\p2.tif". Until a
                            // page matches, imageFile stays the TIFF path itself.
                            var trimIndex = -1;
                            var imageFile = new FilePath(fileManager.TiffFile.Path);
                            foreach (var page in document.Pages)
                            {
                                var imagePath = page.Image.Path;
                                if (string.IsNullOrEmpty(imagePath))
                                {
                                    continue;
                                }

                                if (fileManager.TiffFile.Path.EndsWith(imagePath))
                                {
                                    trimIndex = fileManager.TiffFile.Path.IndexOf(imagePath, System.StringComparison.OrdinalIgnoreCase);
                                }
                                else if (trimIndex != -1)
                                {
                                    imageFile = new FilePath(fileManager.TiffFile.Path.Substring(0, trimIndex) + imagePath);
                                }

                                if (imageFile.Exists)
                                {
                                    currentDocument.AddImageFilePath(imageFile);
                                }
                                else
                                {
                                    // A single missing page image sets the whole document's image
                                    // count to zero, while the pages that do exist are still
                                    // added.
                                    countsByFile[(IxvaroDocumentId)id].ImageFileCount = 0;
                                }
                            }
                        }
                    }

                    if (definition.IncludeFullText)
                    {
                        // Uses the first text source, in priority order, whose file exists; a null
                        // result zeroes the document's text count.
                        var fullTextFilePath = GetFullTextFilePath(document, definition.TextPriorities, caseRoot);
                        if (fullTextFilePath != null)
                        {
                            currentDocument.AddTextFilePath(fullTextFilePath);
                        }
                        else
                        {
                            countsByFile[(IxvaroDocumentId)id].TextFileCount = 0;
                        }
                    }

                    // A document with no file paths is kept only when IncludeRecordsWithoutAFile
                    // is set, and only kept documents are counted in metadataCount.
                    if (currentDocument.ExportFilePaths.Any() || definition.IncludeRecordsWithoutAFile)
                    {
                        lock (lockObj)
                        {
                            currentDocumentIds.Add(currentDocument.DocumentId);
                            currentExportableDocuments.Add(currentDocument);
                            metadataCount++;
                        }
                    }
                });

                // The parallel loop adds ids in no fixed order. DocumentIds is therefore rebuilt
                // from ids, which follows selectedDocuments, and the set only decides which ids
                // belong.
                var hashSetCurrentDocumentIds = new HashSet<IxvaroDocumentId>(currentDocumentIds);

                var filteredDocumentIds = ids.Where(item => hashSetCurrentDocumentIds.Contains(item)).ToList();
                export.DocumentIds.AddRange(filteredDocumentIds);

                // Exportable documents are sorted by parent id with non-attachments first, so
                // their order does not depend on thread timing.
                foreach (var document in currentExportableDocuments.OrderBy(d => d.AttachmentParentID).ThenBy(d => d.IsAttachment).ToList())
                {
                    export.ExportableDocuments.Add(document);
                }

                // Totals sum the per-document counts after the loop has zeroed those with missing
                // files. Two documents estimated at three and two page images, where the second's
                // images are missing, give ImageFileCount 3.
                export.ImageFileCount = countsByFile.Values.Sum(c => c.ImageFileCount);
                export.NativeFileCount = countsByFile.Values.Sum(c => c.NativeFileCount);
                export.TextFileCount = countsByFile.Values.Sum(c => c.TextFileCount);
                export.MetadataCount = metadataCount;

                var updatedExport = new IxvaroExport
                {
                    ExportDirectory = definition.ExportPath,
                    ExportId = ixvaroExportId,
                    Name = definition.Name,
                    State = ExportState.Pending,
                    IncludeImages = definition.IncludeImages,
                    IncludeNatives = definition.IncludeNatives,
                    IncludeTextFiles = definition.IncludeFullText,
                    TextPriorities = definition.TextPriorities,
                    SelectedTagName = definition.SelectedTagName,
                    IncludeRecordsForTaggedDocumentsTag = definition.IncludeRecordsForTaggedDocumentsTag,
                };

                updatedExport.ImageFileCount = countsByFile.Values.Sum(c => c.ImageFileCount);
                updatedExport.NativeFileCount = countsByFile.Values.Sum(c => c.NativeFileCount);
                updatedExport.TextFileCount = countsByFile.Values.Sum(c => c.TextFileCount);
                updatedExport.MetadataCount = metadataCount;

                this.ixvaroExportRepository.UpdateExport(definition.CaseId, updatedExport);

                return export;
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.StartNewExport() completed for caseConfigurationPath '{caseConfigurationPath}' and ixvaroExportId '{ixvaroExportId}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Update the export definition.
        /// </summary>
        /// <param name="ixvaroCaseId">The ID of the case.</param>
        /// <param name="ixvaroExport">The IXVARO export object.</param>
        /// <returns>An updated export object.</returns>
        internal IxvaroExport UpdateExport(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExport)
        {
            return this.ixvaroExportRepository.UpdateExport(ixvaroCaseId, ixvaroExport);
        }

        /// <summary>
        /// Tells whether the identity field holds no repeated non-null value in tblDoc, optionally
        /// only among documents with a tag. The field id's prefix up to the first dot is removed,
        /// so "Extended.Custodian" queries column [Custodian], and BegDocNum is queried as
        /// [BegDoc#].
        /// </summary>
        internal bool ValidateIdentityFieldUniqueness(string caseConfigurationPath, IxvaroFieldId identityFieldId, string tagName)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // The IXVARO interop library doesn't want the Extended. part.
                var delimiterIndex = identityFieldId.ToString().IndexOf('.');
                var fieldName = delimiterIndex == -1 ? (string)identityFieldId : identityFieldId.ToString().Substring(delimiterIndex + 1);

                if (fieldName == BegDocImplemented)
                {
                    fieldName = BegDocActual;
                }

                // Doubling "]" keeps a name containing a bracket inside the bracketed identifier:
                // "A]B" becomes [A]]B].
                var escapedFieldName = fieldName?.Replace("]", "]]");
                // With a tag, the query gains WHERE [tag] =1, so only tagged rows are counted.
                var query = string.IsNullOrWhiteSpace(tagName)
                    ? string.Format(GetIdentityCountsQuery, escapedFieldName)
                    : string.Format(GetIdentityCountsQuery, escapedFieldName) + string.Format(" WHERE [{0}] =1", tagName.Replace("]", "]]"));

                // The case's own database, from its loaded configuration, is queried here, not the
                // portal database.
                var caseConfig = this.ixvaroIntegration.CaseManager.LoadCaseConfiguration(caseConfigurationPath, null);
                var database = GetSqlDatabase(caseConfig);

                (int AllIdentityCount, int UniqueIdentityCount) identityCounts = VELMELIA.GenUtils.Sql.QueryStart
                    .WithDatabase(database)
                    .ReturnsScalar(ParseIdentityCountsQueryResult)
                    .WithText(query)
                    .Execute();

                var allIdentityCount = identityCounts.AllIdentityCount;
                var uniqueIdentityCount = identityCounts.UniqueIdentityCount;

                // COUNT skips NULLs, so values A, B, B, NULL give 3 and 2 and return false, while
                // A, B, NULL give 2 and 2 and return true.
                return allIdentityCount == uniqueIdentityCount;
            }
            finally
            {
                Log.Debug($"IxvaroAdapter.ValidateIdentityFieldUniqueness() completed for caseConfigurationPath '{caseConfigurationPath}' and identityFieldId '{identityFieldId}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Builds a definition from the document's source information. SourceFilePath is RecordPath
        /// without its first component: "Cust1\Mail\Inbox" becomes "Mail\Inbox".
        /// </summary>
        private static IxvaroDocumentDefinition CreateDocumentDefinition(IXVARO.IxvaroInterop.Document.ConcreteIxvaroDocument document, IxvaroDocumentId parentId)
        {
            return new IxvaroDocumentDefinition
            {
                Id = document.Id,
                FamilyId = parentId,
                Directory = document.EdSource?.SourcePath,
                SourceFileName = document.EdSource?.SourceFilename,
                SourceFilePath = string.Join("\\", document.RecordPath.Split(new char[] { '\\' }, System.StringSplitOptions.RemoveEmptyEntries).Skip(1)),
                SourceName = document.EdSource?.SourceName,
            };
        }

        /// <summary>
        /// Masks login and password with one asterisk per character, so the log keeps their lengths
        /// but not their text; a null value becomes an empty mask.
        /// </summary>
        private static string GenerateRedactedDatabaseConnectionString(IxvaroDatabaseConfiguration database)
        {
            string maskedLogin = new string('*', database.Login?.Length ?? 0);
            string maskedPassword = new string('*', database.Password?.Length ?? 0);

            return "IxvaroDatabaseConfiguration { " +
                   $"Database = {database.Database}, " +
                   $"Login = {maskedLogin}, " +
                   $"Password = {maskedPassword}, " +
                   $"Server = {database.Server}, " +
                   $"UseWindowsAuthentication = {database.UseWindowsAuthentication}" +
                   "}";
        }

        /// <summary>
        /// Maps each document id to its extended field values; ToDictionary throws if the same id
        /// appears twice in documents.
        /// </summary>
        private static IReadOnlyDictionary<int, IReadOnlyCollection<(IxvaroFieldId FieldId, string Value)>> GetAllExtendedFieldData(IEnumerable<ConcreteIxvaroDocument> documents, IList<string> allExtendedFieldNames)
        {
            return documents.ToDictionary(document => document.Id, document => GetExtendedFieldsData(document, allExtendedFieldNames));
        }

        /// <summary>
        /// Derives family and range fields for one document from the documents passed in, reading
        /// identity values through GetIdentityFieldValue. Any exception, such as a parent or tblDoc
        /// row that cannot be found, is logged at Trace and becomes null, which GetExportDocuments
        /// records as an unprocessed document.
        /// </summary>
        private static CalculatedIxvaroFields GetCalculatedIxvaroFields(IReadOnlyCollection<ConcreteIxvaroDocument> calculatedFieldsDocuments, IReadOnlyDictionary<int, FieldsNotInIxvaroDocument> missingFieldsById, IReadOnlyDictionary<int, IReadOnlyCollection<(IxvaroFieldId FieldId, string Value)>> extendedFieldsById, ConcreteIxvaroDocument currentDocument, IxvaroFieldId identityFieldId)
        {
            var id = currentDocument.Id;
            var attachmentRange = string.Empty;
            var attachmt = string.Empty;
            var begAttach = string.Empty;
            var endAttach = string.Empty;
            var numAttach = 0;
            try
            {
                // With no tblDoc row, endDocNum is empty, and BatesRange then falls back to
                // BegDocNum alone.
                var endDocNum = missingFieldsById.ContainsKey(id) ? missingFieldsById[id]?.EndDocNum : string.Empty;

                // Family fields are computed when the document has an Attach value, has
                // attachments among the documents, or is itself an attachment; otherwise they stay
                // empty and NumAttach stays 0.
                if (!string.IsNullOrEmpty(currentDocument.Attach) || calculatedFieldsDocuments.Any(d => d.AttachmentParentID == id) || currentDocument.IsAttachment)
                {
                    // An attachment sees its siblings, the attachments with the same parent, while
                    // a parent sees its own attachments. NumAttach counts only a parent's
                    // attachments.
                    var attachments = currentDocument.IsAttachment
                        ? calculatedFieldsDocuments.Where(d => d.IsAttachment && d.AttachmentParentID == currentDocument.AttachmentParentID).ToList()
                        : calculatedFieldsDocuments.Where(d => d.IsAttachment && d.AttachmentParentID == id).ToList();

                    numAttach = currentDocument.IsAttachment ? 0 : attachments.Count;

                    if (attachments.Any())
                    {
                        var parentDocument = calculatedFieldsDocuments.FirstOrDefault(d => !d.IsAttachment && d.Id == currentDocument.AttachmentParentID);
                        if (parentDocument == null)
                        {
                            Log.Error("failed to get parent document ");
                        }
                        else
                        {
                            // Putting the parent first lets BegAttach come from it while EndAttach
                            // comes from the last attachment.
                            attachments.Insert(0, parentDocument);
                        }

                        // Attachmt joins the identity values of the attachments with ";", so
                        // attachments ABC002 and ABC003 give "ABC002;ABC003". An attachment itself
                        // gets an empty value.
                        attachmt = currentDocument.IsAttachment
                            ? string.Empty
                            : string.Join(";", attachments.Where(a => a.IsAttachment).Select(a => GetIdentityFieldValue(missingFieldsById, extendedFieldsById, a, identityFieldId)));

                        // With parent ABC001 and last attachment ABC003 ending at ABC004,
                        // BegAttach is "ABC001", EndAttach is the ending value "ABC004", and
                        // AttachmentRange is "ABC001 - ABC004".
                        begAttach = GetIdentityFieldValue(missingFieldsById, extendedFieldsById, attachments.First(a => !a.IsAttachment), identityFieldId)?.ToString();
                        endAttach = GetIdentityFieldValue(missingFieldsById, extendedFieldsById, attachments.Last(a => a.IsAttachment), identityFieldId, true)?.ToString();

                        attachmentRange = $"{begAttach} - {endAttach}";
                    }
                }

                // BatesRange examples: BegDocNum "A1" with EndDocNum "A5" gives "A1 - A5"; equal
                // values give "A1"; an empty EndDocNum gives "A1"; an empty BegDocNum gives an
                // empty range.
                var bateRange = string.IsNullOrEmpty(currentDocument.BegDocNum)
                    ? string.Empty
                    : string.IsNullOrEmpty(endDocNum)
                        ? currentDocument.BegDocNum
                        : endDocNum == currentDocument.BegDocNum
                            ? endDocNum
                            : $"{currentDocument.BegDocNum} - {endDocNum}";

                // The folder range covers documents sharing this RecordPath, in list order, from
                // the first one's identity value to the last one's ending value. The current
                // document is always among them, so First and Last find an element.
                var documents = calculatedFieldsDocuments.Where(d => d.RecordPath == currentDocument.RecordPath).ToList();
                var folderFirstDoc = GetIdentityFieldValue(missingFieldsById, extendedFieldsById, documents.First(), identityFieldId)?.ToString();
                var folderLastDoc = GetIdentityFieldValue(missingFieldsById, extendedFieldsById, documents.Last(), identityFieldId, true)?.ToString();
                var folderRange = $"{folderFirstDoc} - {folderLastDoc}";

                // ParentId is the parent's identity value and ParentDocId its numeric id; a
                // top-level document gets an empty string and -1. First throws when the parent is
                // not in the list, which ends in a null result.
                var parentId = currentDocument.IsAttachment ? GetIdentityFieldValue(missingFieldsById, extendedFieldsById, calculatedFieldsDocuments.First(d => d.Id == currentDocument.AttachmentParentID), identityFieldId)?.ToString() : string.Empty;

                var parentDocId = currentDocument.IsAttachment ? calculatedFieldsDocuments.First(d => d.Id == currentDocument.AttachmentParentID).Id : -1;

                return new CalculatedIxvaroFields
                {
                    Attachmt = attachmt,
                    AttachmentRange = attachmentRange,
                    BatesRange = bateRange,
                    BegAttach = begAttach,
                    EndAttach = endAttach,
                    FolderRange = folderRange,
                    NumAttach = numAttach,
                    ParentDocId = parentDocId,
                    ParentId = parentId
                };
            }
            catch (Exception exception)
            {
                Log.Trace($"Error generating calculated fields for document with ID {currentDocument.Id}. Exception: {exception.ToLogMessage()}");
                return null;
            }
        }

        /// <summary>
        /// Gets the extended fields in a specific case.
        /// These are the additional fields defined by the user in IXVARO (Changing Field Mapping).
        /// </summary>
        /// <param name="ixvaroCase">The case which contains the extended fields.</param>
        /// <returns>A collection containing the extended fields in the specified case.</returns>
        private static IReadOnlyCollection<DiscoveryPortal.Ixvaro.Fields.IxvaroField> GetExtendedFields(IXVARO.IxvaroInterop.IxvaroCase ixvaroCase)
        {
            // Walks all field definitions and keeps those that are neither system nor tag fields;
            // the walk stops at the first null entry.
            var allFields = ixvaroCase.Fields.GetEnumerator();
            var extendedFields = new List<FieldDefinition>();
            while (allFields.MoveNext())
            {
                var field = allFields.Current;
                if (field == null)
                {
                    break;
                }

                if (!field.System && field.Type != IXVARO.IxvaroInterop.FieldType.Tag)
                {
                    extendedFields.Add(field);
                }
            }

            allFields.Dispose();

            if (!extendedFields.Any())
            {
                return new List<DiscoveryPortal.Ixvaro.Fields.IxvaroField>();
            }

            // Each kept field goes through GetExtendedIxvaroField, which maps unknown types to
            // HTMLText rather than failing.
            return extendedFields.Select(GetExtendedIxvaroField).ToList();
        }

        /// <summary>
        /// Merges two sources of extended values for one document. Fields the document reports as
        /// extended keep their value as text, and a null value stays null. Every other case-level
        /// extended field name is looked up in document.Fields and defaults to an empty string.
        /// With case fields A, B and C and only A reported, the result holds A's value plus B and C
        /// from Fields or "".
        /// </summary>
        private static IReadOnlyCollection<(IxvaroFieldId FieldId, string Value)> GetExtendedFieldsData(ConcreteIxvaroDocument document, IList<string> allExtendedFieldNames)
        {
            var fieldsMarkedAsExtended = document.Fields.ExtendedFields.ToList();
            IList<string> fieldsNotMarkedAsExtended = fieldsMarkedAsExtended.Any()
                ? allExtendedFieldNames.Where(f => !fieldsMarkedAsExtended.Select(e => e.Name).Contains(f)).ToList()
                : allExtendedFieldNames;
            var extendedFields = fieldsMarkedAsExtended.Any()
                ? fieldsMarkedAsExtended.Select(f => (GetExtendedFieldId(f.Name), f.Value?.ToString())).ToList()
                : new List<(IxvaroFieldId, string)>();

            if (!fieldsNotMarkedAsExtended.Any())
            {
                return extendedFields;
            }

            // A lookup failure is logged at Trace and not thrown, and the method still returns the
            // list.
            try
            {
                extendedFields.AddRange(fieldsNotMarkedAsExtended.Select(fieldName =>
                {
                    var fieldId = GetExtendedFieldId(fieldName);
                    var value = document.Fields.ContainsKey(fieldName) ? document.Fields[fieldName].Value?.ToString() ?? string.Empty : string.Empty;
                    return (fieldId, value);
                }));
            }
            catch (Exception exception)
            {
                Log.Trace($"Error getting extended fields data for document with Id: {document.Id}. Exception: {exception.ToLogMessage()}");
            }

            return extendedFields;
        }

        /// <summary>
        /// Maps the library field type to the portal type. A type with no entry becomes HTMLText,
        /// unlike MapToPortalFieldType, which throws for it.
        /// </summary>
        private static DiscoveryPortal.Ixvaro.Fields.IxvaroField GetExtendedIxvaroField(FieldDefinition field)
        {
            var fieldType = field.Type switch
            {
                IXVARO.IxvaroInterop.FieldType.Text => DiscoveryPortal.Domain.Fields.FieldType.Text,
                IXVARO.IxvaroInterop.FieldType.AutoIncrement => DiscoveryPortal.Domain.Fields.FieldType.AutoIncrement,
                IXVARO.IxvaroInterop.FieldType.List => DiscoveryPortal.Domain.Fields.FieldType.List,
                IXVARO.IxvaroInterop.FieldType.Memo => DiscoveryPortal.Domain.Fields.FieldType.Memo,
                IXVARO.IxvaroInterop.FieldType.Date => DiscoveryPortal.Domain.Fields.FieldType.Date,
                IXVARO.IxvaroInterop.FieldType.Numeric => DiscoveryPortal.Domain.Fields.FieldType.Numeric,
                IXVARO.IxvaroInterop.FieldType.Tag => DiscoveryPortal.Domain.Fields.FieldType.Tag,
                IXVARO.IxvaroInterop.FieldType.TinyInt => DiscoveryPortal.Domain.Fields.FieldType.TinyInt,
                IXVARO.IxvaroInterop.FieldType.AnsiText => DiscoveryPortal.Domain.Fields.FieldType.AnsiText,
                IXVARO.IxvaroInterop.FieldType.AnsiMemo => DiscoveryPortal.Domain.Fields.FieldType.AnsiMemo,
                IXVARO.IxvaroInterop.FieldType.Lookup => DiscoveryPortal.Domain.Fields.FieldType.Lookup,
                IXVARO.IxvaroInterop.FieldType.BigInt => DiscoveryPortal.Domain.Fields.FieldType.BigInt,
                _ => DiscoveryPortal.Domain.Fields.FieldType.HTMLText,
            };

            var extendedField = new DiscoveryPortal.Ixvaro.Fields.IxvaroField
            {
                Id = GetExtendedFieldId(field.Name),
                Name = field.Name,
                Type = fieldType,
                IsExtended = true,
            };
            return extendedField;
        }

        /// <summary>
        /// Tries the text sources in the given priority order and returns the first one whose file
        /// exists, or null if none does. An error reading a source's path is logged at Trace and
        /// treated as no path. With priorities OcrText then ExtractedText, no OCR file and an
        /// existing extracted text file, the extracted text file is returned.
        /// </summary>
        private static FilePath GetFullTextFilePath(ConcreteIxvaroDocument document, IEnumerable<TextPriority> textPriorities, string caseRoot)
        {
            FilePath fullTextFile = null;
            var legacyLocationExists = false;
            FileManager fileManager = document.Files;
            foreach (var textPriority in textPriorities)
            {
                var filePath = string.Empty;
                try
                {
                    filePath = textPriority switch
                    {
                        TextPriority.ExtractedText => fileManager.ExtractedText?.Path ?? string.Empty,
                        TextPriority.LinkedText => fileManager.LinkedText?.Path ?? string.Empty,
                        TextPriority.OcrText => GetOcrTextFilePath(document, caseRoot),
                        TextPriority.PrintedText => fileManager.PrintedText?.Path ?? string.Empty,
                        _ => string.Empty
                    };
                }
                catch (System.Exception)
                {
                    Log.Trace($"Could not retrieve full text file path for text priority {textPriority} of document with ID {document.Id}.");
                }

                if (string.IsNullOrWhiteSpace(filePath))
                {
                    Log.Trace($"The full text file path for text priority {textPriority} of document with ID {document.Id} does not exist.");
                    continue;
                }

                fullTextFile = new FilePath(filePath);
                legacyLocationExists = fullTextFile.Exists;
                if (legacyLocationExists)
                {
                    break;
                }
            }

            if (!legacyLocationExists)
            {
                Log.Info($"No full text file was found for the document with ID {document.Id}");
            }

            // fullTextFile can still hold the last tried path even when that file is missing, so
            // the flag, not the variable, decides the result.
            return legacyLocationExists ? fullTextFile : null;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with MD5 and uses the 16-byte hash as the Guid. Equal strings
        /// therefore always give equal ids across calls, and strings that differ only in letter
        /// case give different ids.
        /// </summary>
        private static System.Guid GetGuidForString(string stringToEncode)
        {
            // Create an MD5 hashing algorithm from the crypto service provider.
            using var md5 = System.Security.Cryptography.MD5.Create();

            md5.Initialize();
            md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(stringToEncode));

            return new System.Guid(md5.Hash);
        }

        /// <summary>
        /// The value is looked up in order: extended fields, then the tblDoc columns from
        /// GetMissingFields, then a public property of ConcreteIxvaroDocument with the same name.
        /// Returns null when none of them match.
        /// </summary>
        private static object GetIdentityFieldValue(IReadOnlyDictionary<int, FieldsNotInIxvaroDocument> missingFieldsById, IReadOnlyDictionary<int, IReadOnlyCollection<(IxvaroFieldId FieldId, string Value)>> extendedFieldsById, ConcreteIxvaroDocument document, Fields.IxvaroFieldId identityFieldId, bool isEndingValue = false)
        {
            // For an ending value, the begin field is swapped for the end field, so a range ends
            // at a document's EndDoc value rather than its first number.
            if (identityFieldId == IxvaroFieldIds.BegDocNum && isEndingValue)
            {
                identityFieldId = IxvaroFieldIds.EndDocNum;
            }

            // An extended value for this id takes precedence over tblDoc columns and document
            // properties.
            if (extendedFieldsById.Any() && extendedFieldsById.ContainsKey(document.Id))
            {
                if (extendedFieldsById[document.Id].Select(e => e.FieldId).Contains(identityFieldId))
                {
                    return extendedFieldsById[document.Id].First(e => e.FieldId == identityFieldId).Value;
                }
            }

            // The indexer throws KeyNotFoundException for an id with no tblDoc row.
            // GetCalculatedIxvaroFields catches that and returns null.
            var missingFields = missingFieldsById[document.Id] ?? new FieldsNotInIxvaroDocument();
            var identityFieldName = identityFieldId.ToString();
            // "IxvaroExportDocument.EndDoc#" becomes "EndDoc#", which is the form the switch below
            // and the property names use.
            if (identityFieldName.StartsWith(IxvaroFieldIdPrefix))
            {
                identityFieldName = identityFieldName.Substring(IxvaroFieldIdPrefix.Length);
            }

            switch (identityFieldName)
            {
                case "EndDoc#":
                    return missingFields.EndDocNum;
                case "PgCount":
                    return missingFields.PageCount;
                case "_FTIndex":
                    return missingFields.FtIndex;
                case HiddenTextTagName:
                    return missingFields.HiddenText;
                case "Placeholder_Name":
                    return missingFields.PlaceholderName;
                case "_PS_ARCX":
                    return missingFields.PsArcX;
                case "_PS_ATTX":
                    return missingFields.PsAttX;
                case "_PS_DIGESTX":
                    return missingFields.PsDigestX;
                case "_PS_EMBEDX":
                    return missingFields.PsEmbedX;
                case "_PS_MDX":
                    return missingFields.PsMdX;
                case "_PS_NATIVEX":
                    return missingFields.PsNativeX;
                case "_PS_OLEX":
                    return missingFields.PsOleX;
                default:
                    // Need to get the value of this custom field.
                    var properties = typeof(ConcreteIxvaroDocument).GetProperties();
                    // The match is exact and case-sensitive against the property names of
                    // ConcreteIxvaroDocument.
                    var property = properties.FirstOrDefault(p => p.Name == identityFieldName);
                    return property?.GetValue(document);
            }
        }

        /// <summary>
        /// Reads the label of the import session a document belongs to through its ImportSetId, as
        /// a single string scalar.
        /// </summary>
        private static string GetImportSet(CaseConfiguration caseConfig, int documentId)
        {
            var database = GetSqlDatabase(caseConfig);
            var query = string.Format(GetImportSetQuery, documentId);
            var importSet = VELMELIA.GenUtils.Sql.QueryStart
                .WithDatabase(database)
                .ReturnsScalar<string>()
                .WithText(query)
                .Execute();

            return importSet;
        }

        /// <summary>
        /// Builds caseRoot\RecordPath\&lt;id&gt;.&lt;extension&gt; with the id padded to eight
        /// digits: id 42 with extension "txt" gives a file named 00000042.txt.
        /// </summary>
        private static string GetLegacyFileLocation(ConcreteIxvaroDocument document, string caseRoot, string extension)
        {
            var recordPath = document.RecordPath;

            var fileName = $"{document.Id:D8}.{extension}";
            return PathUtils.Combine(caseRoot, recordPath, fileName);
        }

        private static string GetLegacyImageLocation(ConcreteIxvaroDocument document, string caseRoot)
        {
            return GetLegacyFileLocation(document, caseRoot, document.ImageExt);
        }

        private static string GetLegacyOcrTextLocation(ConcreteIxvaroDocument document, string caseRoot)
        {
            return GetLegacyFileLocation(document, caseRoot, "txt");
        }

        /// <summary>
        /// Reads, in one query, the tblDoc columns the document objects lack for the given ids, and
        /// keys the results by ID.
        /// </summary>
        private static IReadOnlyDictionary<int, FieldsNotInIxvaroDocument> GetMissingFields(CaseConfiguration caseConfig, IEnumerable<int> documentIds)
        {
            var database = GetSqlDatabase(caseConfig);
            var concatenatedIds = string.Join<int>(",", documentIds);
            var query = string.Format(GetMissingFieldsQuery, concatenatedIds);

            return VELMELIA.GenUtils.Sql.QueryStart
                .WithDatabase(database)
                .ReturnsCollection(ParseFieldsNotInDocumentQueryResult)
                .WithText(query)
                .Execute()
                .ToDictionary(field => field.Id);
        }

        /// <summary>
        /// OCR text is taken from the legacy location first, then from the file manager's OcrText
        /// path, and is empty when neither is available.
        /// </summary>
        private static string GetOcrTextFilePath(ConcreteIxvaroDocument document, string caseRoot)
        {
            var legacyLocation = GetLegacyOcrTextLocation(document, caseRoot);

            var fileLocationExists = new FilePath(legacyLocation).Exists;
            if (fileLocationExists)
            {
                return legacyLocation;
            }

            return document.Files.OcrText?.Path ?? string.Empty;
        }

        /// <summary>
        /// Uses the connection string from the case's own configuration, as loaded by the case
        /// manager.
        /// </summary>
        private static VELMELIA.GenUtils.Sql.SqlDatabase GetSqlDatabase(CaseConfiguration caseConfig)
        {
            return new VELMELIA.GenUtils.Sql.SqlDatabase(new VELMELIA.GenUtils.Sql.DbConnector(caseConfig.Database.ConnectionString));
        }

        /// <summary>
        /// Tag field ids are "Tag." plus the name, matching the ids GetTagFields builds.
        /// </summary>
        private static DiscoveryPortal.Ixvaro.Fields.IxvaroFieldId GetTagFieldName(string fieldName)
        {
            return new DiscoveryPortal.Ixvaro.Fields.IxvaroFieldId("Tag." + fieldName);
        }

        /// <summary>
        /// Returns every tag field except HiddenText, with id "Tag." plus the field name.
        /// </summary>
        private static IReadOnlyCollection<DiscoveryPortal.Ixvaro.Fields.IxvaroField> GetTagFields(IXVARO.IxvaroInterop.IxvaroCase ixvaroCase)
        {
            return ixvaroCase.Fields.FieldsOfType(IXVARO.IxvaroInterop.FieldType.Tag).Keys.Where(tagFieldName => tagFieldName != HiddenTextTagName).Select(tagFieldName => new DiscoveryPortal.Ixvaro.Fields.IxvaroField
            {
                Id = "Tag." + tagFieldName,
                Name = tagFieldName,
                Type = DiscoveryPortal.Domain.Fields.FieldType.Tag,
            }).ToList();
        }

        /// <summary>
        /// Gets the system fields in a specific case.
        /// </summary>
        /// <param name="ixvaroCase">The case which contains the system fields.</param>
        /// <returns>A collection containing the system fields in the specified case.</returns>
        private static IReadOnlyCollection<DiscoveryPortal.Ixvaro.Fields.IxvaroField> GetSystemFields(IXVARO.IxvaroInterop.IxvaroCase ixvaroCase)
        {
            // System fields are identified by DisplayAs, with the IxvaroExportDocument. prefix in the
            // id. GetIdentityFieldValue strips that prefix again.
            return ixvaroCase.Fields.Where(field => field.Name != HiddenTextTagName && field.System).Select(field => new DiscoveryPortal.Ixvaro.Fields.IxvaroField
            {
                Id = IxvaroFieldIdPrefix + field.DisplayAs,
                Name = field.DisplayAs,
                Type = MapToPortalFieldType(field.Type),
            }).ToList();
        }

        /// <summary>
        /// An unmapped type throws ArgumentOutOfRangeException, so a single such system field makes
        /// GetSystemFields fail as a whole.
        /// </summary>
        private static DiscoveryPortal.Domain.Fields.FieldType MapToPortalFieldType(IXVARO.IxvaroInterop.FieldType source)
        {
            return source switch
            {
                IXVARO.IxvaroInterop.FieldType.Text => DiscoveryPortal.Domain.Fields.FieldType.Text,
                IXVARO.IxvaroInterop.FieldType.AutoIncrement => DiscoveryPortal.Domain.Fields.FieldType.AutoIncrement,
                IXVARO.IxvaroInterop.FieldType.List => DiscoveryPortal.Domain.Fields.FieldType.List,
                IXVARO.IxvaroInterop.FieldType.Memo => DiscoveryPortal.Domain.Fields.FieldType.Memo,
                IXVARO.IxvaroInterop.FieldType.Date => DiscoveryPortal.Domain.Fields.FieldType.Date,
                IXVARO.IxvaroInterop.FieldType.Numeric => DiscoveryPortal.Domain.Fields.FieldType.Numeric,
                IXVARO.IxvaroInterop.FieldType.Tag => DiscoveryPortal.Domain.Fields.FieldType.Tag,
                IXVARO.IxvaroInterop.FieldType.TinyInt => DiscoveryPortal.Domain.Fields.FieldType.TinyInt,
                IXVARO.IxvaroInterop.FieldType.AnsiText => DiscoveryPortal.Domain.Fields.FieldType.AnsiText,
                IXVARO.IxvaroInterop.FieldType.AnsiMemo => DiscoveryPortal.Domain.Fields.FieldType.AnsiMemo,
                IXVARO.IxvaroInterop.FieldType.Lookup => DiscoveryPortal.Domain.Fields.FieldType.Lookup,
                IXVARO.IxvaroInterop.FieldType.BigInt => DiscoveryPortal.Domain.Fields.FieldType.BigInt,
                _ => throw new System.ArgumentOutOfRangeException(nameof(source), source, $"No mapping defined for {source}")
            };
        }

        /// <summary>
        /// Reads each tag's value for the document. Null stays null; otherwise the boxed value is
        /// unboxed as a byte and compared with 1, so 1 gives true and 0 gives false. A value boxed
        /// as any other type makes the unboxing throw InvalidCastException.
        /// </summary>
        private static IReadOnlyCollection<(IxvaroFieldId FieldId, bool? Value)> GetTagFieldValues(IXVARO.IxvaroInterop.Document.IxvaroDocument document, IEnumerable<string> allTagFieldNames)
        {
            return allTagFieldNames.Select(fieldName => new { fieldName, value = document.Fields[fieldName].Value == null ? (bool?)null : (byte)document.Fields[fieldName].Value == 1 }).Select(a => (GetTagFieldName(a.fieldName), a.value)).ToList();
        }

        private static IReadOnlyCollection<IxvaroTag> GetTags(IXVARO.IxvaroInterop.IxvaroCase ixvaroCase)
        {
            // Copying into a new dictionary lets HiddenText be removed without changing the case's
            // own field collection.
            IDictionary<string, IXVARO.IxvaroInterop.Fields.IField> tags = ixvaroCase.Fields.FieldsOfType(IXVARO.IxvaroInterop.FieldType.Tag).ToDictionary(t => t.Key, t => t.Value);

            tags.Remove(HiddenTextTagName);

            if (!tags.Any())
            {
                return new List<IxvaroTag>();
            }

            // Name and Id are both the tag's field name.
            return tags.Select(tag => new IxvaroTag
            {
                Name = tag.Key,
                Id = tag.Key,
            }).ToList();
        }

        private static bool IsImageInLegacyLocation(ConcreteIxvaroDocument document, string caseRoot)
        {
            var legacyLocation = GetLegacyImageLocation(document, caseRoot);
            return new FilePath(legacyLocation).Exists;
        }

        /// <summary>
        /// Builds a portal case from a TblCases row. The id comes from the CaseDir text through
        /// GetCaseId, the same function GetCase applies to a configuration path.
        /// </summary>
        private static IxvaroCase ParseCaseData(System.Data.Common.DbDataReader r)
        {
            var caseDir = r.GetString("CaseDir");
            var caseName = r.GetString("CaseName");
            IxvaroCaseId caseId = IxvaroAdapter.GetCaseId(caseDir);
            return new IxvaroCase
            {
                CaseDirectory = caseDir,
                CaseId = caseId,
                Name = caseName,
            };
        }

        /// <summary>
        /// Reads columns by position in GetMissingFieldsQuery order. Byte columns are widened to
        /// nullable short with NULL kept as null, and PgCount is read as a non-null int.
        /// </summary>
        private static FieldsNotInIxvaroDocument ParseFieldsNotInDocumentQueryResult(System.Data.Common.DbDataReader reader)
        {
            return new FieldsNotInIxvaroDocument
            {
                Id = reader.GetInt32(0),
                EndDocNum = reader.GetStringNullable(1),
                PageCount = reader.GetInt32(2),
                FtIndex = reader.GetByteNullable(3) is { } b1 ? (short?)b1 : null,
                HiddenText = reader.GetByteNullable(4) is { } b2 ? (short?)b2 : null,
                PlaceholderName = reader.GetStringNullable(5),
                PsArcX = reader.GetByteNullable(6) is { } b3 ? (short?)b3 : null,
                PsAttX = reader.GetByteNullable(7) is { } b4 ? (short?)b4 : null,
                PsDigestX = reader.GetByteNullable(8) is { } b5 ? (short?)b5 : null,
                PsEmbedX = reader.GetByteNullable(9) is { } b6 ? (short?)b6 : null,
                PsMdX = reader.GetByteNullable(10) is { } b7 ? (short?)b7 : null,
                PsNativeX = reader.GetByteNullable(11) is { } b8 ? (short?)b8 : null,
                PsOleX = reader.GetByteNullable(12) is { } b9 ? (short?)b9 : null,
            };
        }

        /// <summary>
        /// Column 0 holds the count of all non-null values and column 1 the count of distinct ones,
        /// in GetIdentityCountsQuery order.
        /// </summary>
        private static (int AllIdentityCount, int UniqueIdentityCount) ParseIdentityCountsQueryResult(System.Data.Common.DbDataReader reader)
        {
            return new()
            {
                Item1 = reader.GetInt32(0),
                Item2 = reader.GetInt32(1),
            };
        }

        /// <summary>
        /// A top-level document is its own family, so its FamilyId equals its id.
        /// </summary>
        private static IxvaroDocumentDefinition ToDocumentDefinition(ConcreteIxvaroDocument document)
        {
            return CreateDocumentDefinition(document, document.Id);
        }

        private static IxvaroDocumentDefinition ToDocumentDefinition(ConcreteIxvaroDocument parentDocument, ConcreteIxvaroDocument childDocument)
        {
            return CreateDocumentDefinition(childDocument, parentDocument.Id);
        }

        /// <summary>
        /// This is a wrapper that gives us a retention/retry mechanism in case the underlying DLL behavior attempts to return an error
        /// around SQL CLR types, especially related to values that should handle this but don't.
        /// This method seems to result from incompatibility between the version of Mircosoft.Data.SqlClient the DLL is referencing
        /// and the version available to the DLL, but there's no way for us to modify the DLL to reference a better version of the library.
        /// Retaining the case DLL objects between calls appears to mitigate this somewhat.
        /// </summary>
        /// <param name="ixvaroCase">
        /// The IXVARO case DLL object associated with the document collection being requested.
        /// </param>
        private IReadOnlyCollection<ConcreteIxvaroDocument> GetAllDocuments(IXVARO.IxvaroInterop.IxvaroCase ixvaroCase)
        {
            // The first SqlNullValueException arrives with retries at 1. UpdateExtendedProps then
            // blanks NULL values, and continue jumps to the loop test, which passes. A second
            // SqlNullValueException, now at retries 2, is logged and gives null, so the read is
            // tried at most twice. Any other exception returns null at once.
            var retries = 0;
            do
            {
                try
                {
                    retries++;
                    return ixvaroCase.Documents.GetAll().ToList();
                }
                catch (System.ArgumentOutOfRangeException aooree)
                {
                    Log.Error($"ArgumentOutOfRangeException thrown by IXVARO.IxvaroInterop.IxvaroCase.Documents.GetAll(). No documents were returned for this IXVARO case. Cannot continue. Exception: {aooree.ToLogMessage()}");
                    return null;
                }
                catch (System.Data.SqlTypes.SqlNullValueException snvex)
                {
                    if (retries == 2)
                    {
                        Log.Error($"SqlNullValueException thrown by IXVARO.IxvaroInterop.IxvaroCase.Documents.GetAll(). No documents were returned for this IXVARO case. Cannot continue. Exception: {snvex.ToLogMessage()}");
                        return null;
                    }

                    if (UpdateExtendedProps(ixvaroCase))
                    {
                        continue;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Exception thrown by IXVARO.IxvaroInterop.IxvaroCase.Documents.GetAll(). No documents were returned for this IXVARO case. Cannot continue. Exception: {ex.ToLogMessage()}");
                    return null;
                }
            }
            while (retries <= 2);

            return null;
        }

        /// <summary>
        /// Same two-attempt scheme as GetAllDocuments, for one page of documents after lastPath and
        /// lastDocOrder.
        /// </summary>
        private IReadOnlyCollection<ConcreteIxvaroDocument> GetDocBatch(IXVARO.IxvaroInterop.IxvaroCase ixvaroCase, int batchSize, string lastPath, int lastDocOrder, bool includeFamily = true)
        {
            var retries = 0;
            do
            {
                try
                {
                    retries++;
                    return ixvaroCase.Documents.GetDocBatch(batchSize, lastPath, lastDocOrder, includeFamily).ToList();
                }
                catch (System.ArgumentOutOfRangeException aooree)
                {
                    Log.Error($"ArgumentOutOfRangeException thrown by IXVARO.IxvaroInterop.IxvaroCase.Documents.GetDocBatch(). No documents were returned for this IXVARO case. Cannot continue. Exception: {aooree.ToLogMessage()}");
                    return null;
                }
                catch (System.Data.SqlTypes.SqlNullValueException snvex)
                {
                    if (retries == 2)
                    {
                        Log.Error($"SqlNullValueException thrown by IXVARO.IxvaroInterop.IxvaroCase.Documents.GetDocBatch(). No documents were returned for this IXVARO case. Cannot continue. Exception: {snvex.ToLogMessage()}");
                        return null;
                    }

                    if (UpdateExtendedProps(ixvaroCase))
                    {
                        continue;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Exception thrown by IXVARO.IxvaroInterop.IxvaroCase.Documents.GetDocBatch(). No documents were returned for this IXVARO case. Cannot continue. Exception: {ex.ToLogMessage()}");
                    return null;
                }
            }
            while (retries <= 2);

            return null;
        }

        /// <summary>
        /// Same two-attempt scheme as GetAllDocuments. includeFamily defaults to false, and
        /// GetSelectedDocuments calls this without it.
        /// </summary>
        private IReadOnlyCollection<ConcreteIxvaroDocument> GetDocsByTagName(IXVARO.IxvaroInterop.IxvaroCase ixvaroCase, string tagname, bool includeFamily = false)
        {
            var retries = 0;
            do
            {
                try
                {
                    retries++;
                    return ixvaroCase.Documents.GetDocsByTagName(tagname, true, includeFamily).ToList();
                }
                catch (System.ArgumentOutOfRangeException aooree)
                {
                    Log.Error($"ArgumentOutOfRangeException thrown by IXVARO.IxvaroInterop.IxvaroCase.Documents.GetDocsByTagName(). No documents were returned for this IXVARO case. Cannot continue. Exception: {aooree.ToLogMessage()}");
                    return null;
                }
                catch (System.Data.SqlTypes.SqlNullValueException snvex)
                {
                    if (retries == 2)
                    {
                        Log.Error($"SqlNullValueException thrown by IXVARO.IxvaroInterop.IxvaroCase.Documents.GetDocsByTagName(). No documents were returned for this IXVARO case. Cannot continue. Exception: {snvex.ToLogMessage()}");
                        return null;
                    }

                    if (UpdateExtendedProps(ixvaroCase))
                    {
                        continue;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Exception thrown by IXVARO.IxvaroInterop.IxvaroCase.Documents.GetDocsByTagName(). No documents were returned for this IXVARO case. Cannot continue. Exception: {ex.ToLogMessage()}");
                    return null;
                }
            }
            while (retries <= 2);

            return null;
        }

        /// <summary>
        /// Same two-attempt scheme as GetAllDocuments, for one page of tagged documents;
        /// includeFamily defaults to true here.
        /// </summary>
        private IReadOnlyCollection<ConcreteIxvaroDocument> GetDocBatchByTagName(IXVARO.IxvaroInterop.IxvaroCase ixvaroCase, string tagname, int batchSize, string lastPath, int lastDocOrder, bool includeFamily = true)
        {
            var retries = 0;
            do
            {
                try
                {
                    retries++;
                    return ixvaroCase.Documents.GetDocBatchByTagName(batchSize, lastPath, lastDocOrder, tagname, true, includeFamily).ToList();
                }
                catch (System.ArgumentOutOfRangeException aooree)
                {
                    Log.Error($"ArgumentOutOfRangeException thrown by IXVARO.IxvaroInterop.IxvaroCase.Documents.GetDocBatchByTagName(). No documents were returned for this IXVARO case. Cannot continue. Exception: {aooree.ToLogMessage()}");
                    return null;
                }
                catch (System.Data.SqlTypes.SqlNullValueException snvex)
                {
                    if (retries == 2)
                    {
                        Log.Error($"SqlNullValueException thrown by IXVARO.IxvaroInterop.IxvaroCase.Documents.GetDocBatchByTagName(). No documents were returned for this IXVARO case. Cannot continue. Exception: {snvex.ToLogMessage()}");
                        return null;
                    }

                    if (UpdateExtendedProps(ixvaroCase))
                    {
                        continue;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Exception thrown by IXVARO.IxvaroInterop.IxvaroCase.Documents.GetDocBatchByTagName(). No documents were returned for this IXVARO case. Cannot continue. Exception: {ex.ToLogMessage()}");
                    return null;
                }
            }
            while (retries <= 2);

            return null;
        }

        /// <summary>
        /// Builds the map from folder id to path covering every level of every document folder: a
        /// path "A\B\C" contributes "A", "A\B" and "A\B\C". Ids are MD5-based Guids of those
        /// strings, so GetVirtualFolderChildren can compute the same ids from paths.
        /// </summary>
        private IReadOnlyDictionary<Guid, string> GetAllVirtualDirectoryIds(IXVARO.IxvaroInterop.IxvaroCase ixvaroCase)
        {
            var allFolders = ixvaroCase.Documents.GetFolderDocumentCounts().Select(f => f.Path).Distinct().ToList();

            // A case with no folder paths gets an empty map.
            if (allFolders == null || allFolders.Count == 0)
            {
                return new Dictionary<Guid, string>();
            }

            var subfolders = new List<string>();
            foreach (var folder in allFolders)
            {
                // Split the folder path into components
                var components = folder.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

                // Iterate over the folder components and construct subfolder paths
                for (int i = 1; i <= components.Length; i++)
                {
                    var subfolderPath = string.Join(@"\", components.Take(i));
                    // Add the subfolder path to the list if it is not already present
                    if (!subfolders.Contains(subfolderPath))
                    {
                        // Each prefix is added once, because sibling folders share their parent
                        // prefixes.
                        subfolders.Add(subfolderPath);
                    }
                }
            }

            return subfolders.ToDictionary(GetGuidForString);
        }

        /// <summary>
        /// Estimates per-document file counts before any file is located. A document gets one
        /// native when natives are wanted and it has a SourceFile; one image if the legacy image
        /// exists, otherwise one per page; and one text file when full text is wanted.
        /// StartNewExport later zeroes counts for files it cannot find. Returns null when the
        /// documents cannot be read.
        /// </summary>
        private IDictionary<IxvaroDocumentId, FileCounts> GetFileCountsByFile(
            IxvaroExportDefinition definition,
            string caseConfigurationPath,
            List<ConcreteIxvaroDocument> selectedDocs = null)
        {
            var ixvaroCase = this.GetIxvaroCase(checkCaseFileExistence: false, caseConfigurationPath: ref caseConfigurationPath);
            var caseRoot = ixvaroCase.HomeDirectory;
            var countsByFile = new Dictionary<IxvaroDocumentId, FileCounts>();
            var documents = selectedDocs != null && selectedDocs.Any() ? selectedDocs : GetSelectedDocuments(ixvaroCase, definition.SelectedTagName);
            if (documents == null)
            {
                return null;
            }

            foreach (var document in documents)
            {
                var imageFileCount = 0;
                var nativeFileCount = 0;
                var textFileCount = 0;
                var currentDocumentIncludeNatives = definition.IncludeNatives;
                // When natives are requested and the tag is set, the tag decides whether a native
                // is counted for this document.
                if (currentDocumentIncludeNatives && !string.IsNullOrEmpty(definition.IncludeRecordsForTaggedDocumentsTag))
                {
                    currentDocumentIncludeNatives = document.Tags.Any(t => t.Name == definition.IncludeRecordsForTaggedDocumentsTag && (t.Value ?? false));
                }

                if (currentDocumentIncludeNatives && !string.IsNullOrEmpty(document.SourceFile))
                {
                    nativeFileCount = 1;
                }

                if (definition.IncludeImages)
                {
                    if (IsImageInLegacyLocation(document, caseRoot))
                    {
                        imageFileCount++;
                    }
                    else
                    {
                        imageFileCount += document.Pages.Count;
                    }
                }

                if (definition.IncludeFullText)
                {
                    textFileCount = 1;
                }

                var fileCounts = new FileCounts
                {
                    ImageFileCount = imageFileCount,
                    NativeFileCount = nativeFileCount,
                    TextFileCount = textFileCount,
                };

                // Dictionary.Add throws if the same document id appears twice.
                countsByFile.Add(document.Id, fileCounts);
            }

            return countsByFile;
        }

        /// <summary>
        /// Counts come from the library for the whole case or for one tag, not from checks on
        /// individual documents.
        /// </summary>
        internal FileCounts GetFileCounts(string caseConfigurationPath, string tagName = null)
        {
            var docCounts = GetIxvaroCase(checkCaseFileExistence: false, caseConfigurationPath: ref caseConfigurationPath).Documents.GetDocumentCounts(tagName, true, true);

            return new FileCounts
            {
                ImageFileCount = docCounts.ImageFileCount,
                NativeFileCount = docCounts.NativeCount,
                TextFileCount = docCounts.TextCount,
                DocCount = docCounts.TotalDocCount,
            };
        }

        /// <summary>
        /// Appends project.ini to the caller's path through ref, so callers log and hash the full
        /// ini path. The cached case is returned when the path lies under its home directory plus a
        /// backslash, compared as a case-sensitive string, so a different letter case or separator
        /// opens the case again. With checkCaseFileExistence set, a missing ini file gives null;
        /// otherwise the library opens the case and its errors propagate.
        /// </summary>
        private IXVARO.IxvaroInterop.IxvaroCase GetIxvaroCase(bool checkCaseFileExistence, ref string caseConfigurationPath)
        {
            caseConfigurationPath = AppendIniFile(caseConfigurationPath);

            if (cachedIxvaroCase != null && caseConfigurationPath.StartsWith(cachedIxvaroCase.HomeDirectory + @"\"))
            {
                return cachedIxvaroCase;
            }

            if (checkCaseFileExistence && !(new FilePath(caseConfigurationPath)).Exists)
            {
                Log.Warning($"Could not find case configuration file '{caseConfigurationPath}'. Skipping case.");
                return null;
            }

            var ixvaroCase = this.ixvaroIntegration.CaseManager.Open(caseConfigurationPath, null);
            // The newly opened case replaces any earlier cached one, so alternating between two
            // cases reopens each of them every time.
            cachedIxvaroCase = ixvaroCase;

            return ixvaroCase;
        }

        /// <summary>
        /// The root folder's name is the last component of the case's home directory, and its id is
        /// the hash of that name, which GetVirtualFolderChildren compares against to recognize a
        /// request for the root. HasChildren is true when the case has any documents, and Documents
        /// is always 0.
        /// </summary>
        private IxvaroVirtualFolder GetVirtualRootFolder(IXVARO.IxvaroInterop.IxvaroCase ixvaroCase)
        {
            // The directory map is rebuilt only when the home directory differs from the one it
            // was built for. The default pair has a null key, so the first call always builds it.
            if (virtualDirectoryPathIds.Key != ixvaroCase.HomeDirectory)
            {
                virtualDirectoryPathIds = new KeyValuePair<string, IReadOnlyDictionary<Guid, string>>(
                    ixvaroCase.HomeDirectory,
                    GetAllVirtualDirectoryIds(ixvaroCase));
            }

            var folderPathComponents = ixvaroCase.HomeDirectory.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            var folderName = folderPathComponents.Last();
            var homeFolderDocumentCounts = ixvaroCase.Documents.GetDocumentCounts(null, true, true);

            return new IxvaroVirtualFolder
            {
                Name = folderName,
                Id = GetGuidForString(folderName),
                HasChildren = homeFolderDocumentCounts.TotalDocCount > 0,
                Documents = 0,
            };
        }

        /// <summary>
        /// Blanks NULL values in the case database's tblExtendedProps. It returns true when the
        /// update ran, and false after logging when the update threw, which the retry loops take as
        /// a reason to stop. Loading the configuration happens outside the try, so a failure there
        /// propagates.
        /// </summary>
        private bool UpdateExtendedProps(IXVARO.IxvaroInterop.IxvaroCase ixvaroCase)
        {
            var caseConfigurationPath = this.AppendIniFile(ixvaroCase.HomeDirectory);

            var caseConfig = this.ixvaroIntegration.CaseManager.LoadCaseConfiguration(caseConfigurationPath, null);
            var database = GetSqlDatabase(caseConfig);

            try
            {
                Log.Info($"Attempting to replace any NULL values in the 'tblExtendedProps' IXVARO table with empty strings, to address an issue with retrieving documents.");
                VELMELIA.GenUtils.Sql.QueryStart
                    .WithDatabase(database)
                    .ReturnsNothing()
                    .WithText(UpdateTblExtendedPropsQuery)
                    .Execute();

                return true;
            }
            catch (Exception exception)
            {
                Log.Error($"Exception thrown while trying to update NULL values in IXVARO table 'tblExtendedProps' with empty strings. Cannot continue. Exception: {exception.ToLogMessage()}");
                return false;
            }
        }
    }
}
