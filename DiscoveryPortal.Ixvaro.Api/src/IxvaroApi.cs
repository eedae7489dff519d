/*
 * Forwards case, tag, field, folder, export and import requests to an IxvaroAdapter that the
 * instance builds and owns, and to an injected importer. The adapter holds the export repository
 * given to the constructor, and every instance call shares that adapter. Decrypting the FTM
 * connection string needs both collaborators: the importer supplies the cipher text and the
 * adapter decrypts it. The batch document query keeps its position in two ref cursors that the
 * caller must carry from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Ixvaro.Document;
using DiscoveryPortal.Ixvaro.Fields;
using IXVARO.IxvaroInterop.Document;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils;

namespace DiscoveryPortal.Ixvaro.Api
{
    /// <summary>
    /// Facade over IxvaroAdapter and IIxvaroImporter; every case, tag, field, folder and export call is
    /// passed through, and only GetFields and GetExportId add logic of their own.
    /// </summary>
    public class IxvaroApi : IIxvaroApi, IIxvaroJobApi
    {
        /// <summary>
        /// Canonical export id for untagged exports; GetExportId returns this exact casing for a
        /// blank tag and for any tag that matches it ignoring case.
        /// </summary>
        public const string TaglessExportName = "Export All Documents";

        private readonly IIxvaroImporter ixvaroImporter;
        /// <summary>
        /// Created in the constructor rather than injected, so it is bound to the repository passed
        /// there and is not shared with other instances.
        /// </summary>
        private readonly IxvaroAdapter ixvaroAdapter;

        public IxvaroApi(IIxvaroExportRepository ixvaroExportRepository, IIxvaroImporter ixvaroImporter)
        {
            this.ixvaroImporter = ixvaroImporter;
            ixvaroAdapter = new IxvaroAdapter(ixvaroExportRepository);
        }

        public string AppendIniFile(string caseConfigurationPath)
        {
            return ixvaroAdapter.AppendIniFile(caseConfigurationPath);
        }

        public IReadOnlyCollection<IxvaroCase> GetCases(IxvaroConfiguration configuration)
        {
            return ixvaroAdapter.GetCases(configuration);
        }

        public FileCounts GetFileCounts(IxvaroExportDefinition definition, string caseConfigurationPath, string tagName = null)
        {
            return ixvaroAdapter.GetFileCounts(caseConfigurationPath, tagName);
        }

        public IxvaroCase GetIxvaroCase(string caseConfigurationPath)
        {
            return ixvaroAdapter.GetCase(caseConfigurationPath);
        }

        public IxvaroCase GetIxvaroCase(string caseConfigurationPath, out IxvaroCaseConfiguration ixvaroCaseConfiguration)
        {
            return ixvaroAdapter.GetCase(caseConfigurationPath, out ixvaroCaseConfiguration);
        }

        public IxvaroCaseStatus GetCaseStatus(string caseConfigurationPath)
        {
            return ixvaroAdapter.GetCaseStatus(caseConfigurationPath);
        }

        public IxvaroExport GetExport(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId)
        {
            return ixvaroAdapter.GetExport(ixvaroCaseId, ixvaroExportId);
        }

        /// <summary>
        /// Builds the case's field list from four sources in a fixed order: system, static, tag and
        /// extended fields. It then drops fields whose name is on the exclusion list.
        /// </summary>
        public IReadOnlyCollection<IxvaroField> GetFields(string caseConfigurationPath)
        {
            // A null or empty path returns an empty collection without calling the adapter.
            if (string.IsNullOrEmpty(caseConfigurationPath))
            {
                return Array.Empty<IxvaroField>();
            }

            var systemFields = ixvaroAdapter.GetSystemFields(caseConfigurationPath);
            var staticFields = FieldUtils.GetIxvaroFields();
            // System and static fields are merged first, so a static field with the same Id as a
            // system field collapses into one entry.
            var systemStaticFields = systemFields.Concat(staticFields).DistinctBy(x => x.Id).ToList();
            var tagFields = ixvaroAdapter.GetTagFields(caseConfigurationPath);
            var extendedFields = ixvaroAdapter.GetExtendedFields(caseConfigurationPath);
            // Tag and extended fields join the merged list, and DistinctBy again leaves one field
            // per Id across all four sources.
            var ixvaroFields = systemStaticFields.Concat(tagFields).Concat(extendedFields).DistinctBy(x => x.Id).ToList();
            var excludedFields = FieldUtils.GetExludedFields();
            // The exclusion test compares names with ==, so it is exact and case-sensitive. An
            // excluded name is removed whichever source supplied the field.
            return ixvaroFields.Where(field => !excludedFields.Any(excludedField => excludedField == field.Name)).ToList();
        }

        public IReadOnlyCollection<IxvaroVersion> GetSupportedVersions()
        {
            // Fixed list with a single entry, version 7.14; it is not read from the installed
            // product.
            return new List<IxvaroVersion> {new IxvaroVersion {Major = 7, Minor = 14}};
        }

        public IReadOnlyCollection<IxvaroTag> GetTags(string caseConfigurationPath)
        {
            return ixvaroAdapter.GetTags(caseConfigurationPath);
        }

        public IReadOnlyCollection<IxvaroVirtualFolder> GetVirtualFolderChildren(string caseConfigurationPath, IxvaroVirtualFolderId parentFolderId)
        {
            return ixvaroAdapter.GetVirtualFolderChildren(caseConfigurationPath, parentFolderId);
        }

        public IxvaroVirtualFolder GetVirtualRootFolder(string caseConfigurationPath)
        {
            return ixvaroAdapter.GetVirtualRootFolder(caseConfigurationPath);
        }

        public IxvaroExport StartNewExport(IxvaroExportDefinition definition, IxvaroExportId exportId, string caseConfigurationPath, List<ConcreteIxvaroDocument> selectedDocuments)
        {
            return ixvaroAdapter.StartNewExport(definition, exportId, caseConfigurationPath, selectedDocuments);
        }

        public List<ConcreteIxvaroDocument> GetSelectedDocuments(string caseConfigurationPath, string tagName)
        {
            return ixvaroAdapter.GetSelectedDocumentsWithConfig(caseConfigurationPath, tagName);
        }

        /// <summary>
        /// lastPath and lastDocOrder are passed by ref, so the values the adapter leaves in them
        /// reach the caller. The caller passes them back on the next call to continue from where
        /// the previous batch ended.
        /// </summary>
        public List<ConcreteIxvaroDocument> GetSelectedDocumentsBatch(string caseConfigurationPath, string tagName,
            int batchSize, ref string lastPath, ref int lastDocOrder, bool includeFamily = true)
        {
            return ixvaroAdapter.GetSelectedDocumentsBatchWithConfig(caseConfigurationPath, tagName, batchSize,
                ref lastPath, ref lastDocOrder, includeFamily);
        }

        public bool ValidateIdentityFieldUniqueness(string caseConfigurationPath, IxvaroFieldId identityFieldId, string tagName)
        {
            return ixvaroAdapter.ValidateIdentityFieldUniqueness(caseConfigurationPath, identityFieldId, tagName);
        }

        public IxvaroTestResult Test(IxvaroConfiguration configuration)
        {
            // Calls a static adapter method, so the test does not involve this instance's adapter
            // or its export repository.
            return IxvaroAdapter.TestConfiguration(configuration);
        }

        public string GetDecryptedFtmConnectionString(IxvaroConfiguration configuration)
        {
            // The importer supplies only the encrypted form; the adapter's GetDecryptedString
            // turns it into usable text, so this order of calls is required.
            var cipherText = ixvaroImporter.GetEncryptedFtmConnectionString(configuration);
            return ixvaroAdapter.GetDecryptedString(cipherText);
        }

        public IReadOnlyCollection<IxvaroDocumentDefinition> GetDocumentDefinitions(string caseConfigurationPath, IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExport, List<ConcreteIxvaroDocument> selectedDocuments)
        {
            return ixvaroAdapter.GetDocumentDefinitions(caseConfigurationPath, ixvaroCaseId, ixvaroExport, selectedDocuments);
        }

        public void AddDocumentsToIxvaroCase(string caseConfigurationPath, string ixvaroDbConnectionString, string newVirtualPath, string ftmDbConnectionString,
            IList<IxvaroImportDocument> documents, string tagName, System.Threading.CancellationToken cancellationToken, IProgress<IxvaroWriterProgress> progress = null)
        {
            // Cancellation and the optional progress reporter are handed straight to the importer;
            // this method does no work of its own around the import.
            ixvaroImporter.AddDocumentsToIxvaroCase(caseConfigurationPath, ixvaroDbConnectionString, newVirtualPath, ftmDbConnectionString, documents, tagName, cancellationToken, progress);
        }

        public IReadOnlyCollection<IxvaroExportDocument> GetExportDocuments(IIxvaroExporter ixvaroExporter, IxvaroFieldId identityFieldId,
            string caseConfigurationPath, IxvaroCaseId ixvaroCaseId, IxvaroExport export, bool exportNativesAsLinks, int batchSize,
            IReadOnlyCollection<IxvaroDocumentId> ignoredDocuments, System.Threading.CancellationToken cancellationToken,
            out IList<(IxvaroDocumentId, string)> unprocessedDocs, List<ConcreteIxvaroDocument> selectedDocuments)
        {
            // unprocessedDocs is filled by the adapter and pairs each document id with a string.
            // The ignored and selected document lists pass through unchanged.
            return ixvaroAdapter.GetExportDocuments(
                ixvaroExporter, identityFieldId, caseConfigurationPath, ixvaroCaseId,
                export, exportNativesAsLinks, batchSize, ignoredDocuments, cancellationToken, out unprocessedDocs, selectedDocuments);
        }

        public void MarkAsExported(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId, IEnumerable<IxvaroDocumentId> completedIds)
        {
            ixvaroAdapter.MarkAsExported(ixvaroCaseId, ixvaroExportId, completedIds);
        }

        public void ResetExportedDocuments(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExport)
        {
            ixvaroAdapter.ResetExportedDocuments(ixvaroCaseId, ixvaroExport);
        }

        /// <summary>
        /// Unlike the overload above, this one passes the specific ids to reset along with the
        /// export.
        /// </summary>
        public void ResetExportedDocuments(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExport, IEnumerable<IxvaroDocumentId> idsToReset)
        {
            ixvaroAdapter.ResetExportedDocuments(ixvaroCaseId, ixvaroExport, idsToReset);
        }

        /// <summary>
        /// Maps a tag name to an export id. For example, null, "" or "  " gives "Export All
        /// Documents", "EXPORT ALL DOCUMENTS" gives "Export All Documents", and "Privileged" stays
        /// "Privileged". The string result becomes an IxvaroExportId through an implicit
        /// conversion.
        /// </summary>
        public static IxvaroExportId GetExportId(string tagName)
        {
            if (string.IsNullOrWhiteSpace(tagName))
            {
                return TaglessExportName;
            }
            return tagName.Equals(TaglessExportName, StringComparison.OrdinalIgnoreCase) ? TaglessExportName : tagName;
        }

        public static string GetIxvaroInstalledPath()
        {
            // A new integration object is created on every call. The path is read from its system
            // settings each time rather than cached.
            var integration = new IXVARO.IxvaroInterop.IxvaroIntegration();
            return integration.IxvaroSystemSettings.Install;
        }
    }
}
