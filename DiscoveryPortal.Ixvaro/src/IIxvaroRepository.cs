/*
 * Declares the repository contract for a case. It registers and looks up cases by configuration
 * path or by id. It reads fields, tags, virtual folders and status, and creates or updates custom
 * fields. It starts exports from a definition and a selected-document list, and fetches the tagged
 * selection whole or in batches.
 */
using DiscoveryPortal.Ixvaro.Document;
using DiscoveryPortal.Ixvaro.Fields;
using IXVARO.IxvaroInterop.Document;
using System.Collections.Generic;

namespace DiscoveryPortal.Ixvaro
{
    public interface IIxvaroRepository
    {
        /// <summary>
        /// Registers the case at the given configuration path and returns its new id.
        /// </summary>
        IxvaroCaseId AddNewCaseToRepository(string caseConfigurationPath);

        IxvaroCustomField CreateCustomField(IxvaroCaseId ixvaroCaseId, IxvaroCustomField field);

        string GetCaseConfigurationPath(IxvaroCaseId ixvaroCaseId);

        IReadOnlyCollection<IxvaroCase> GetCases();

        IxvaroCaseStatus GetCaseStatus(string caseConfigurationPath);

        IxvaroExport GetExport(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId);

        /// <summary>
        /// tagName defaults to null when the caller omits it.
        /// </summary>
        FileCounts GetFileCounts(IxvaroExportDefinition definition, string tagName = null);

        IReadOnlyCollection<IxvaroField> GetFields(IxvaroCaseId ixvaroCaseId);

        IxvaroInstallationStatus GetInstallationStatus();

        IxvaroCase GetIxvaroCase(string caseConfigurationPath);

        IxvaroCase GetIxvaroCase(IxvaroCaseId ixvaroCaseId);

        IReadOnlyCollection<IxvaroTag> GetTags(string caseConfigurationPath);

        IReadOnlyCollection<IxvaroTag> GetTags(IxvaroCaseId ixvaroCaseId);

        /// <summary>
        /// Children are fetched by parent id; GetVirtualRootFolder below supplies the starting
        /// folder.
        /// </summary>
        IReadOnlyCollection<IxvaroVirtualFolder> GetVirtualFolderChildren(IxvaroCaseId ixvaroCaseId, IxvaroVirtualFolderId parentFolderId);

        IxvaroVirtualFolder GetVirtualRootFolder(IxvaroCaseId ixvaroCaseId);

        IxvaroExport StartNewExport(IxvaroExportDefinition definition, IxvaroExportId exportId, List<ConcreteIxvaroDocument> selectedDocuments);

        List<ConcreteIxvaroDocument> GetSelectedDocuments(IxvaroCaseId ixvaroCaseId, string tagName);

        /// <summary>
        /// lastPath and lastDocOrder are ref parameters, so the implementation can advance them. A
        /// caller can pass the same variables into the next call to continue after the last batch.
        /// includeFamily defaults to true.
        /// </summary>
        List<ConcreteIxvaroDocument> GetSelectedDocumentsBatch(IxvaroCaseId ixvaroCaseId, string tagName, int batchSize, ref string lastPath, ref int lastDocOrder, bool includeFamily = true);

        IxvaroTestResult Test(IxvaroConfiguration configuration);

        IxvaroCustomField UpdateCustomField(IxvaroCaseId ixvaroCaseId, IxvaroCustomField field);

    }
}
