/*
 * Callers name a case either by IxvaroCaseId or by its configuration path, and each call goes
 * straight to the IXVARO repository, except configuration reads and writes, which go to the
 * credential repository. The class keeps no state beyond the two references given to its
 * constructor, so it does not require any order of calls. Paged document selection passes its
 * cursor by reference, so the repository can hand position values back through the caller's own
 * variables.
 */
using System.Collections.Generic;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Ixvaro.Fields;
using IXVARO.IxvaroInterop.Document;
using IxvaroCustomField = DiscoveryPortal.Ixvaro.Fields.IxvaroCustomField;

namespace DiscoveryPortal.Ixvaro
{
    /// <summary>
    /// Facade over the IXVARO repository and the credential repository; every method forwards its
    /// arguments to one of them unchanged.
    /// </summary>
    public sealed class IxvaroManager
    {
        /// <summary>
        /// Used only by GetConfiguration and SaveConfiguration; every other method goes through
        /// ixvaroRepository.
        /// </summary>
        private readonly ICredentialRepository credentialManager;
        private readonly IIxvaroRepository ixvaroRepository;

        /// <summary>
        /// Both dependencies are stored as given; a null one fails only when a method that uses it
        /// is first called.
        /// </summary>
        public IxvaroManager(ICredentialRepository credentialManager, IIxvaroRepository ixvaroRepository)
        {
            this.credentialManager = credentialManager;
            this.ixvaroRepository = ixvaroRepository;
        }

        /// <summary>
        /// Takes a configuration path and yields an IxvaroCaseId, the key that the ID-based methods
        /// below accept.
        /// </summary>
        public IxvaroCaseId AddNewCaseToRepository(string caseConfigurationPath)
        {
            return this.ixvaroRepository.AddNewCaseToRepository(caseConfigurationPath);
        }

        /// <summary>
        /// IxvaroCustomField here is the type from the Fields namespace, chosen by the using alias
        /// above rather than any same-named interop type.
        /// </summary>
        public IxvaroCustomField CreateCustomField(IxvaroCaseId ixvaroCaseId, IxvaroCustomField field)
        {
            return this.ixvaroRepository.CreateCustomField(ixvaroCaseId, field);
        }

        public string GetCaseConfigurationPath(IxvaroCaseId ixvaroCaseId)
        {
            return this.ixvaroRepository.GetCaseConfigurationPath(ixvaroCaseId);
        }

        public IxvaroCaseStatus GetCaseStatus(string caseConfigurationPath)
        {
            return this.ixvaroRepository.GetCaseStatus(caseConfigurationPath);
        }

        /// <summary>
        /// Configuration is read from the credential repository rather than the IXVARO repository, so
        /// it is held with stored credentials.
        /// </summary>
        public IxvaroConfiguration GetConfiguration()
        {
            return this.credentialManager.Get<IxvaroConfiguration>();
        }

        public IxvaroExport GetExport(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId)
        {
            return this.ixvaroRepository.GetExport(ixvaroCaseId, ixvaroExportId);
        }

        public IEnumerable<IxvaroField> GetFields(IxvaroCaseId ixvaroCaseId)
        {
            return this.ixvaroRepository.GetFields(ixvaroCaseId);
        }

        /// <summary>
        /// When tagName is omitted, null is passed on to the repository as the tag.
        /// </summary>
        public FileCounts GetFileCounts(IxvaroExportDefinition definition, string tagName = null)
        {
            return this.ixvaroRepository.GetFileCounts(definition, tagName);
        }

        public IxvaroInstallationStatus GetInstallationStatus()
        {
            return this.ixvaroRepository.GetInstallationStatus();
        }

        /// <summary>
        /// This overload and the next look a case up by path or by ID; GetTags below has the same
        /// pair.
        /// </summary>
        public IxvaroCase GetIxvaroCase(string caseConfigurationPath)
        {
            return this.ixvaroRepository.GetIxvaroCase(caseConfigurationPath);
        }

        public IxvaroCase GetIxvaroCase(IxvaroCaseId ixvaroCaseId)
        {
            return this.ixvaroRepository.GetIxvaroCase(ixvaroCaseId);
        }

        /// <summary>
        /// Gets the list of cases that this user has opened previously with IXVARO Pre-Discovery.
        /// </summary>
        /// <returns>
        /// A read-only list of cases.
        /// </returns>
        public IEnumerable<IxvaroCase> GetIxvaroCases()
        {
            return this.ixvaroRepository.GetCases();
        }

        public IReadOnlyCollection<IxvaroTag> GetTags(string caseConfigurationPath)
        {
            return this.ixvaroRepository.GetTags(caseConfigurationPath);
        }

        public IReadOnlyCollection<IxvaroTag> GetTags(IxvaroCaseId ixvaroCaseId)
        {
            return this.ixvaroRepository.GetTags(ixvaroCaseId);
        }

        /// <summary>
        /// The folder tree is walked by starting from GetVirtualRootFolder and passing a folder's
        /// Id here as parentFolderId.
        /// </summary>
        public IReadOnlyCollection<IxvaroVirtualFolder> GetVirtualFolderChildren(IxvaroCaseId ixvaroCaseId, IxvaroVirtualFolderId parentFolderId)
        {
            return this.ixvaroRepository.GetVirtualFolderChildren(ixvaroCaseId, parentFolderId);
        }

        public IxvaroVirtualFolder GetVirtualRootFolder(IxvaroCaseId ixvaroCaseId)
        {
            return this.ixvaroRepository.GetVirtualRootFolder(ixvaroCaseId);
        }

        /// <summary>
        /// Writes to the same credential store that GetConfiguration reads, so a saved
        /// configuration is what the next GetConfiguration returns from that store.
        /// </summary>
        public void SaveConfiguration(IxvaroConfiguration configuration)
        {
            this.credentialManager.Store(configuration);
        }

        /// <summary>
        /// selectedDocuments has the type that GetSelectedDocuments and GetSelectedDocumentsBatch
        /// return, so their results can be passed here directly.
        /// </summary>
        public IxvaroExport StartNewExport(
            IxvaroExportDefinition definition,
            IxvaroExportId exportId,
            List<ConcreteIxvaroDocument> selectedDocuments)
        {
            return this.ixvaroRepository.StartNewExport(definition, exportId, selectedDocuments);
        }

        public List<ConcreteIxvaroDocument> GetSelectedDocuments(IxvaroCaseId ixvaroCaseId, string tagName)
        {
            return this.ixvaroRepository.GetSelectedDocuments(ixvaroCaseId, tagName);
        }

        /// <summary>
        /// Because lastPath and lastDocOrder are ref parameters, any values the repository assigns
        /// to them are written back into the caller's variables; includeFamily defaults to true.
        /// </summary>
        public List<ConcreteIxvaroDocument> GetSelectedDocumentsBatch(IxvaroCaseId ixvaroCaseId, string tagName, int batchSize, ref string lastPath, ref int lastDocOrder, bool includeFamily = true)
        {
            return this.ixvaroRepository.GetSelectedDocumentsBatch(ixvaroCaseId, tagName, batchSize, ref lastPath, ref lastDocOrder, includeFamily);
        }

        /// <summary>
        /// The configuration is passed in directly and not stored, so it can be checked with Test
        /// before SaveConfiguration is called.
        /// </summary>
        public IxvaroTestResult Test(IxvaroConfiguration configuration)
        {
            return this.ixvaroRepository.Test(configuration);
        }

        public IxvaroCustomField UpdateCustomField(IxvaroCaseId ixvaroCaseId, IxvaroCustomField field)
        {
            return this.ixvaroRepository.UpdateCustomField(ixvaroCaseId, field);
        }
    }
}
