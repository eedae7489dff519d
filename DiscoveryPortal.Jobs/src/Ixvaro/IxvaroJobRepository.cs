/*
 * Gives jobs one repository over IXVARO by delegating to two collaborators. IxvaroManager handles
 * cases, case configuration, exports, selections, fields and database settings, and IIxvaroJobApi
 * handles importing, exporting, marking and validating documents. API calls that work on a case
 * first resolve the case configuration path through the manager, so the manager must know the case
 * before those calls. Connection strings are assembled here from the manager's database
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Document;
using DiscoveryPortal.Ixvaro.Fields;
using IXVARO.IxvaroInterop.Document;

namespace DiscoveryPortal.Jobs.Ixvaro
{
    internal sealed class IxvaroJobRepository : IIxvaroJobRepository
    {
        private readonly IIxvaroJobApi ixvaroApi;
        private readonly IxvaroManager ixvaroManager;

        public IxvaroJobRepository(IxvaroManager ixvaroManager, IIxvaroJobApi ixvaroApi)
        {
            this.ixvaroManager = ixvaroManager;
            this.ixvaroApi = ixvaroApi;
        }

        public IxvaroCaseId AddNewCaseToRepository(string homeDirectory)
        {
            return ixvaroManager.AddNewCaseToRepository(homeDirectory);
        }

        public void AddDocumentsToIxvaroCase(
            IxvaroCaseId ixvaroCaseId,
            string ixvaroCaseName,
            string newVirtualPath,
            string ftmDbConnectionString,
            IList<IxvaroImportDocument> documents,
            string tagName,
            CancellationToken cancellationToken,
            IProgress<IxvaroWriterProgress>? progress = null)
        {
            // The configuration path comes from the case id, but the database connection string
            // comes from the case name. Both arguments must therefore describe the same case, or
            // the configuration and the target database will not match.
            var configurationPath = ixvaroManager.GetCaseConfigurationPath(ixvaroCaseId);
            var caseDatabaseConnectionString = GetCaseConnectionString(ixvaroCaseName);

            ixvaroApi.AddDocumentsToIxvaroCase(
                configurationPath,
                caseDatabaseConnectionString,
                newVirtualPath,
                ftmDbConnectionString,
                documents,
                tagName,
                cancellationToken,
                progress);
        }

        public IxvaroCase GetCase(IxvaroCaseId ixvaroCaseId)
        {
            return ixvaroManager.GetIxvaroCase(ixvaroCaseId);
        }

        /// <summary>
        /// Uses the case name as the database name and takes the server and credentials from the
        /// manager's database configuration. For example, case name CaseA on server S gives a
        /// connection string for database CaseA on S.
        /// </summary>
        public string GetCaseConnectionString(string caseName)
        {
            var config = ixvaroManager.GetConfiguration().Database;
            return DiscoveryPortal.Ixvaro.Api.IxvaroAdapter.GetDatabaseConnectionString(
                config.Server,
                caseName,
                config.UseWindowsAuthentication,
                config.Login,
                config.Password);
        }

        /// <summary>
        /// Passes the whole manager configuration to the API, not only its database section.
        /// </summary>
        public string GetDecryptedFtmConnectionString()
        {
            return ixvaroApi.GetDecryptedFtmConnectionString(
                ixvaroManager.GetConfiguration());
        }

        public IReadOnlyCollection<IxvaroDocumentDefinition> GetDocumentDefinitions(
            IxvaroCaseId ixvaroCaseId,
            IxvaroExport ixvaroExport,
            List<ConcreteIxvaroDocument> selectedDocuments)
        {
            var configurationPath = ixvaroManager.GetCaseConfigurationPath(ixvaroCaseId);
            return ixvaroApi.GetDocumentDefinitions(configurationPath, ixvaroCaseId, ixvaroExport, selectedDocuments);
        }

        /// <summary>
        /// The return type allows null, and the manager's result is passed through unchanged.
        /// </summary>
        public IxvaroExport? GetExport(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId)
        {
            return ixvaroManager.GetExport(ixvaroCaseId, ixvaroExportId);
        }

        /// <summary>
        /// Returns whatever StartNewExport gives for this definition, id and selection. Any reuse
        /// of an existing export depends on the manager.
        /// </summary>
        public IxvaroExport GetOrCreateIxvaroExport(
            IxvaroExportDefinition definition,
            IxvaroExportId exportId,
            List<ConcreteIxvaroDocument> selectedDocuments)
        {
            return ixvaroManager.StartNewExport(definition, exportId, selectedDocuments);
        }

        public List<ConcreteIxvaroDocument>? GetSelectedDocuments(IxvaroCaseId ixvaroCaseId, string tagName)
        {
            return ixvaroManager.GetSelectedDocuments(ixvaroCaseId, tagName);
        }

        /// <summary>
        /// lastPath and lastDocOrder are passed on by reference, so whatever the manager writes to
        /// them is visible to the caller after return. This lets the caller carry state from one
        /// batch call to the next. includeFamily defaults to true.
        /// </summary>
        public List<ConcreteIxvaroDocument>? GetSelectedDocumentsBatch(
            IxvaroCaseId ixvaroCaseId,
            string tagName,
            int batchSize,
            ref string lastPath,
            ref int lastDocOrder,
            bool includeFamily = true)
        {
            return ixvaroManager.GetSelectedDocumentsBatch(ixvaroCaseId, tagName, batchSize, ref lastPath, ref lastDocOrder, includeFamily);
        }

        public FileCounts GetDocumentCounts(IxvaroExportDefinition ixvaroExportDefinition, string tagName)
        {
            return ixvaroManager.GetFileCounts(ixvaroExportDefinition, tagName);
        }

        /// <summary>
        /// unprocessedDocs is filled through the API's out argument, and each entry pairs a
        /// document id with error details. ignoredDocuments and selectedDocuments may be null and
        /// are forwarded as given.
        /// </summary>
        public IReadOnlyCollection<IxvaroExportDocument> GetExportDocuments(
            IIxvaroExporter ixvaroExporter,
            IxvaroFieldId identityFieldId,
            IxvaroCaseId ixvaroCaseId,
            IxvaroExport export,
            bool exportNativesAsLinks,
            int batchSize,
            IReadOnlyCollection<IxvaroDocumentId>? ignoredDocuments,
            CancellationToken cancellationToken,
            out IList<(IxvaroDocumentId DocumentId, string ErrorDetails)> unprocessedDocs,
            List<ConcreteIxvaroDocument>? selectedDocuments)
        {
            var configurationPath = ixvaroManager.GetCaseConfigurationPath(ixvaroCaseId);
            return ixvaroApi.GetExportDocuments(
                ixvaroExporter,
                identityFieldId,
                configurationPath,
                ixvaroCaseId,
                export,
                exportNativesAsLinks,
                batchSize,
                ignoredDocuments,
                cancellationToken,
                out unprocessedDocs,
                selectedDocuments);
        }

        public IEnumerable<IxvaroField> GetFields(IxvaroCaseId ixvaroCaseId)
        {
            return ixvaroManager.GetFields(ixvaroCaseId);
        }

        /// <summary>
        /// Built the same way as GetCaseConnectionString, but uses the configured database name
        /// instead of a case name.
        /// </summary>
        public string GetManagementConnectionString()
        {
            var config = ixvaroManager.GetConfiguration().Database;
            return DiscoveryPortal.Ixvaro.Api.IxvaroAdapter.GetDatabaseConnectionString(
                config.Server,
                config.Database,
                config.UseWindowsAuthentication,
                config.Login,
                config.Password);
        }

        /// <summary>
        /// Forwards straight to the API without resolving a configuration path, unlike the calls
        /// that read or write documents.
        /// </summary>
        public void MarkAsExported(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId, IEnumerable<IxvaroDocumentId> completedIdNumbers)
        {
            ixvaroApi.MarkAsExported(ixvaroCaseId, ixvaroExportId, completedIdNumbers);
        }

        /// <summary>
        /// This overload resets for the export without any id list. The next overload also passes
        /// idsToReset, to name which documents are affected.
        /// </summary>
        public void ResetExportedDocuments(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExport)
        {
            ixvaroApi.ResetExportedDocuments(ixvaroCaseId, ixvaroExport);
        }

        public void ResetExportedDocuments(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExport, IEnumerable<IxvaroDocumentId> idsToReset)
        {
            ixvaroApi.ResetExportedDocuments(ixvaroCaseId, ixvaroExport, idsToReset);
        }

        /// <summary>
        /// The case id is used only to find the configuration path. The API receives that path, the
        /// identity field and the tag name.
        /// </summary>
        public bool ValidateIdentityFieldUniqueness(IxvaroFieldId identityFieldId, IxvaroCaseId ixvaroCaseId, string tagName)
        {
            var configurationPath = ixvaroManager.GetCaseConfigurationPath(ixvaroCaseId);
            return ixvaroApi.ValidateIdentityFieldUniqueness(configurationPath, identityFieldId, tagName);
        }
    }
}
