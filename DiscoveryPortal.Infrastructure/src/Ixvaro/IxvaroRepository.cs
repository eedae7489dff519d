using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Fields;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Fields;
using VELMELIA.Logging;
using IXVARO.IxvaroInterop.Document;

namespace DiscoveryPortal.Infrastructure.Ixvaro;

/// <summary>
/// Ixvaro Repository
/// </summary>
[DiscoveryPortal.Infrastructure.Factory.Service<DiscoveryPortal.Ixvaro.IIxvaroRepository>]
internal sealed class IxvaroRepository : IIxvaroRepository
{
    private readonly ICredentialRepository credentialManager;
    private readonly IxvaroCustomFieldRepository customFieldRepository;
    private readonly IIxvaroApi ixvaroApi;
    private readonly IxvaroConfigurationRepository ixvaroConfigurationRepository;

    /// <summary>
    /// Constructor for the Ixvaro Repository.
    /// </summary>
    /// <param name="ixvaroApi">Ixvaro Api</param>
    /// <param name="customFieldRepository">Ixvaro Custom Field Repository</param>
    /// <param name="ixvaroConfigurationRepository">Ixvaro Configuration Repository</param>
    /// <param name="credentialManager">Credential Manager</param>
    public IxvaroRepository(
        IIxvaroApi ixvaroApi,
        IxvaroCustomFieldRepository customFieldRepository,
        IxvaroConfigurationRepository ixvaroConfigurationRepository,
        ICredentialRepository credentialManager)
    {
        this.ixvaroApi = ixvaroApi;
        this.customFieldRepository = customFieldRepository;
        this.ixvaroConfigurationRepository = ixvaroConfigurationRepository;
        this.credentialManager = credentialManager;
    }

    /// <summary>
    /// Adds new case to repository
    /// </summary>
    /// <param name="caseConfigurationPath">path to ini file</param>
    public IxvaroCaseId AddNewCaseToRepository(string caseConfigurationPath)
    {
        // Fetching the case also stores its configuration path, so this registers the case and
        // later id-based lookups depend on that side effect.
        var ixvaroCase = GetIxvaroCase(caseConfigurationPath);
        return ixvaroCase.CaseId;
    }

    /// <summary>
    ///  Creates new field
    /// </summary>
    /// <param name="ixvaroCaseId">case id</param>
    /// <param name="field">field</param>
    /// <returns>new field</returns>
    public IxvaroCustomField CreateCustomField(IxvaroCaseId ixvaroCaseId, IxvaroCustomField field)
    {
        // Returns the first created field only; when Create yields nothing the result is null
        // despite the non-null declaration.
        return customFieldRepository.Create(ixvaroCaseId, new[] { field }).FirstOrDefault()!;
    }

    /// <summary>
    /// Gets case configuration path
    /// </summary>
    /// <param name="ixvaroCaseId">case id</param>
    /// <returns>path to ini file</returns>
    public string GetCaseConfigurationPath(IxvaroCaseId ixvaroCaseId)
    {
        // Throws or returns null if the case was never cached by GetCases or GetIxvaroCase(string),
        // because there is no fallback lookup.
        return this.ixvaroConfigurationRepository.GetCaseConfiguration(ixvaroCaseId).CaseConfigurationPath;
    }

    /// <summary>
    /// Gets all cases from ixvaro
    /// </summary>
    /// <returns>list of ixvaro cases</returns>
    public IReadOnlyCollection<IxvaroCase> GetCases()
    {
        // Every listed case has its configuration cached, so id-based methods work for any case
        // seen here.
        var cases = this.ixvaroApi.GetCases(this.GetConfiguration());

        foreach (var c in cases)
        {
            var configuration = new IxvaroCaseConfiguration
                                {
                                    CaseConfigurationPath = this.ixvaroApi.AppendIniFile(c.CaseDirectory),
                                    CaseName = c.Name
                                };
            this.ixvaroConfigurationRepository.StoreCaseConfiguration(c.CaseId, configuration);
        }

        return cases;
    }

    /// <summary>
    /// Gets case status
    /// </summary>
    /// <param name="caseConfigurationPath">path to ini file</param>
    /// <returns>case status</returns>
    public IxvaroCaseStatus GetCaseStatus(string caseConfigurationPath)
    {
        return this.ixvaroApi.GetCaseStatus(caseConfigurationPath);
    }

    /// <summary>
    /// Gets ixvaro export
    /// </summary>
    /// <param name="ixvaroCaseId">case id</param>
    /// <param name="ixvaroExportId">ixvaro export id</param>
    public IxvaroExport GetExport(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId)
    {
        return this.ixvaroApi.GetExport(ixvaroCaseId, ixvaroExportId);
    }

    /// <summary>
    /// Gets file counts
    /// </summary>
    /// <param name="definition">file definition</param>
    /// <param name="tagName">tag name</param>
    /// <returns>file counts</returns>
    public DiscoveryPortal.Ixvaro.FileCounts GetFileCounts(IxvaroExportDefinition definition, string? tagName = null)
    {
        return ixvaroApi.GetFileCounts(definition, GetCaseConfiguration(definition.CaseId).CaseConfigurationPath, tagName);
    }

    /// <summary>
    /// Gets fields from ixvaro
    /// </summary>
    /// <param name="ixvaroCaseId">Id of the Ixvaro case</param>
    /// <returns>List of Ixvaro fields</returns>
    public IReadOnlyCollection<IxvaroField> GetFields(IxvaroCaseId ixvaroCaseId)
    {
        var sw = Stopwatch.StartNew();
        try
        {
            var ixvaroCaseConfiguration = this.ixvaroConfigurationRepository.GetCaseConfiguration(ixvaroCaseId);

            // A case with no stored configuration is queried with an empty path rather than
            // skipped, so the outcome for an unknown case rests on how the API treats an empty
            // path.
            var ixvaroFields = this.ixvaroApi.GetFields(ixvaroCaseConfiguration?.CaseConfigurationPath ?? string.Empty);
            var customFields = this.customFieldRepository.GetAllCustomFields(ixvaroCaseId);

            // Built-in and custom fields are merged into one list and sorted case-insensitively by
            // name, so "abc" and "ABC" sort together; duplicates are kept.
            return ixvaroFields.Concat<IxvaroField>(customFields)
                            .OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase)
                            .ToList();
        }
        finally
        {
            // Logged in finally so the timing is written even when a lookup throws.
            Log.Debug($"IxvaroRepository.GetFields() completed for IXVARO case ID '{ixvaroCaseId}' in {sw.ElapsedMilliseconds}ms.");
        }
    }

    /// <summary>
    /// Gets installation status
    /// </summary>
    /// <returns>installation status</returns>
    public IxvaroInstallationStatus GetInstallationStatus()
    {
        // Any failure while probing the installation is logged and reported as not installed, so
        // callers never see an exception here.
        try
        {
            var ixvaroInstallFinder = IxvaroInstallFinder.Create();
            if (!ixvaroInstallFinder.IsInstalled())
            {
                return new IxvaroInstallationStatus
                       {
                           IsInstalled = false,
                           CanUseIxvaro = false
                       };
            }

            var supportedVersions = this.ixvaroApi.GetSupportedVersions();
            // The version is only read after IsInstalled succeeds; the null-forgiving operator
            // assumes an installed application always reports a version.
            var currentVersion = ixvaroInstallFinder.GetInstalledVersion()!;

            return new IxvaroInstallationStatus
                   {
                       CanUseIxvaro = supportedVersions.Any(v => v.Equals(currentVersion)),
                       CurrentVersion = currentVersion,
                       IsInstalled = true,
                       SupportedVersions = supportedVersions
                   };
        }
        catch (Exception e)
        {
            Log.Warning($"Unable to determine installation status of Ixvaro, message: {e.ToLogMessage()}");
        }

        return new IxvaroInstallationStatus
               {
                   IsInstalled = false,
                   CanUseIxvaro = false
               };
    }

    /// <summary>
    /// Gets a ixvaro case by path
    /// </summary>
    /// <param name="caseConfigurationPath">configuration path</param>
    /// <returns>ixvaro case</returns>
    public IxvaroCase GetIxvaroCase(string caseConfigurationPath)
    {
        // The configuration returned alongside the case is cached so id-based calls can later
        // resolve its path.
        var ixvaroCase = this.ixvaroApi.GetIxvaroCase(caseConfigurationPath, out var ixvaroCaseConfiguration);
        this.StoreCaseConfiguration(ixvaroCase.CaseId, ixvaroCaseConfiguration);
        return ixvaroCase;
    }

    /// <summary>
    /// Gets a ixvaro case by id
    /// </summary>
    /// <param name="ixvaroCaseId">ixvaro case id</param>
    /// <returns>ixvaro case</returns>
    public IxvaroCase GetIxvaroCase(IxvaroCaseId ixvaroCaseId)
    {
        // Relies on a previously cached configuration for this id.
        var path = GetCaseConfigurationPath(ixvaroCaseId);
        return ixvaroApi.GetIxvaroCase(path);
    }

    /// <summary>
    /// Gets tags
    /// </summary>
    /// <param name="caseConfigurationPath">configuration path</param>
    /// <returns>list of ixvaro tags</returns>
    public IReadOnlyCollection<IxvaroTag> GetTags(string caseConfigurationPath)
    {
        return ixvaroApi.GetTags(caseConfigurationPath);
    }

    /// <summary>
    /// Gets tags
    /// </summary>
    /// <param name="ixvaroCaseId">case id</param>
    /// <returns>list of ixvaro tags</returns>
    public IReadOnlyCollection<IxvaroTag> GetTags(IxvaroCaseId ixvaroCaseId)
    {
        var path = GetCaseConfigurationPath(ixvaroCaseId);
        return ixvaroApi.GetTags(path);
    }

    /// <summary>
    /// Gets children virtual folders
    /// </summary>
    /// <param name="ixvaroCaseId">case id</param>
    /// <param name="parentFolderId">parent folder id</param>
    /// <returns>list of ixvaro virtual folders</returns>
    public IReadOnlyCollection<IxvaroVirtualFolder> GetVirtualFolderChildren(IxvaroCaseId ixvaroCaseId, IxvaroVirtualFolderId parentFolderId)
    {
        var path = GetCaseConfigurationPath(ixvaroCaseId);
        return ixvaroApi.GetVirtualFolderChildren(path, parentFolderId);
    }

    /// <summary>
    /// Gets root virtual folder
    /// </summary>
    /// <param name="ixvaroCaseId">case id</param>
    /// <returns>virtual folder</returns>
    public IxvaroVirtualFolder GetVirtualRootFolder(IxvaroCaseId ixvaroCaseId)
    {
        var path = GetCaseConfigurationPath(ixvaroCaseId);
        return ixvaroApi.GetVirtualRootFolder(path);
    }

    /// <summary>
    /// Starts new export
    /// </summary>
    /// <param name="definition">export definition</param>
    /// <param name="exportId">export id</param>
    /// <param name="selectedDocuments">selected documents</param>
    /// <returns>ixvaro export</returns>
    public IxvaroExport StartNewExport(IxvaroExportDefinition definition, IxvaroExportId exportId, List<ConcreteIxvaroDocument> selectedDocuments)
    {
        return ixvaroApi.StartNewExport(definition, exportId, GetCaseConfiguration(definition.CaseId).CaseConfigurationPath, selectedDocuments);
    }

    /// <summary>
    /// Gets selected documents
    /// </summary>
    /// <param name="ixvaroCaseId">case id</param>
    /// <param name="tagName">tag name</param>
    /// <returns>list of selected ixvaro documents</returns>
    public List<ConcreteIxvaroDocument> GetSelectedDocuments(IxvaroCaseId ixvaroCaseId, string tagName)
    {
        return ixvaroApi.GetSelectedDocuments(GetCaseConfiguration(ixvaroCaseId).CaseConfigurationPath, tagName);
    }

    /// <summary>
    /// Gets selected documents in batches
    /// </summary>
    /// <param name="ixvaroCaseId">case id</param>
    /// <param name="tagName">tag name</param>
    /// <param name="batchSize">maximum number of documents to return</param>
    /// <param name="lastPath">keyset cursor: RelativeFilePath of last document in previous batch</param>
    /// <param name="lastDocOrder">keyset cursor: VirtualDocOrder of last document in previous batch</param>
    /// <param name="includeFamily">when false, excludes family attachment documents</param>
    /// <returns>list of selected ixvaro documents; empty list when no more documents</returns>
    public List<ConcreteIxvaroDocument> GetSelectedDocumentsBatch(IxvaroCaseId ixvaroCaseId, string tagName, int batchSize, ref string lastPath, ref int lastDocOrder, bool includeFamily = true)
    {
        // The cursor is passed by reference and advanced by the call; callers must feed back the
        // updated values and stop when an empty list is returned.
        return ixvaroApi.GetSelectedDocumentsBatch(GetCaseConfiguration(ixvaroCaseId).CaseConfigurationPath, tagName, batchSize, ref lastPath, ref lastDocOrder, includeFamily);
    }

    /// <summary>
    /// Tests connection
    /// </summary>
    /// <param name="configuration">configuration</param>
    /// <returns>test result</returns>
    public IxvaroTestResult Test(IxvaroConfiguration configuration)
    {
        return this.ixvaroApi.Test(configuration);
    }

    /// <summary>
    /// Updates field
    /// </summary>
    /// <param name="ixvaroCaseId">case id</param>
    /// <param name="field">field</param>
    /// <returns>updated field</returns>
    public IxvaroCustomField UpdateCustomField(IxvaroCaseId ixvaroCaseId, IxvaroCustomField field)
    {
        return customFieldRepository.UpdateCustomField(ixvaroCaseId, field);
    }

    private IxvaroCaseConfiguration GetCaseConfiguration(IxvaroCaseId ixvaroCaseId)
    {
        return ixvaroConfigurationRepository.GetCaseConfiguration(ixvaroCaseId);
    }

    private IxvaroConfiguration GetConfiguration()
    {
        return credentialManager.Get<IxvaroConfiguration>();
    }

    private void StoreCaseConfiguration(IxvaroCaseId ixvaroCaseId, IxvaroCaseConfiguration ixvaroCaseConfiguration)
    {
        this.ixvaroConfigurationRepository.StoreCaseConfiguration(ixvaroCaseId, ixvaroCaseConfiguration);
    }
}
