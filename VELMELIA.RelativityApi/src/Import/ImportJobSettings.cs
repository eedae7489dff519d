/*
 * Gathers the settings for an import job as mostly nullable properties, several marked [Required].
 * Defaults cover billing, the multi-value and nested delimiters, the audit level and the
 * extracted-text path flag. WorkspaceArtifactId carries a CopyToPropertyName attribute naming
 * CaseArtifactId. The static From methods convert Import API and bulk import enums to the local
 * enums by casting the underlying number, so the two enum sets must keep matching numeric values.
 */
using System.Text;
using VELMELIA.RelativityApi.Common.Enums;
using VELMELIA.RelativityApi.Utilities;
using OverwriteMode = kCura.Relativity.DataReaderClient.OverwriteModeEnum;
using ImportNativeFileCopyMode = kCura.Relativity.DataReaderClient.NativeFileCopyModeEnum;

namespace VELMELIA.RelativityApi.Import;
public class ImportJobSettings
{
    public string? ApplicationName { get; set; }


    public string? BulkLoadFileFieldDelimiter { get; set; }

    public string? DataGridIDColumnName { get; set; }

    [Required]
    public int? DestinationFolderArtifactId { get; set; }

    /// <summary>
    /// Non-nullable view of DestinationFolderArtifactId. Reading gives 0 when it is unset, and
    /// writing stores into that same property, so both names always read back the same id.
    /// </summary>
    public int DestinationFolderArtifactID
    {
        get => DestinationFolderArtifactId ?? 0;
        set => DestinationFolderArtifactId = value;
    }

    public bool Billable { get; set; } = true;

    public bool? DisableControlNumberCompatibilityMode { get; set; }

    public bool? DisableExtractedTextEncodingCheck { get; set; }

    public bool? DisableExtractedTextFileLocationValidation { get; set; }

    public bool? DisableNativeLocationValidation { get; set; }

    public bool? DisableNativeValidation { get; set; }

    public bool DisableUserSecurityCheck { get; set; }

    public Encoding? ExtractedTextEncoding { get; set; }

    [Required]
    public bool? ExtractedTextFieldContainsFilePath { get; set; } = false;

    public string? FileNameColumn { get; set; }

    public string? FileSizeColumn { get; set; }

    public bool? FileSizeMapped { get; set; }

    public string? FolderPathSourceFieldName { get; set; }

    [Required]
    public int? IdentityFieldId { get; set; }

    public bool LoadImportedFullTextFromServer { get; set; }

    public string? LongTextColumnThatContainsPathToFullText { get; set; }

    public int? MaximumErrorCount { get; set; }

    public bool MoveDocumentsInAppendOverlayMode { get; set; }

    [Required]
    public NativeFileCopyModeEnum? NativeFileCopyMode { get; set; }

    [Required]
    public string NativeFilePathSourceFieldName { get; set; }

    /// <summary>
    /// Defaults are ';' for MultiValueDelimiter and a single backslash for NestedValueDelimiter;
    /// the backslash is escaped in the char literal.
    /// </summary>
    public char MultiValueDelimiter { get; set; } = ';';
    public char NestedValueDelimiter { get; set; } = '\\';

    public IList<int>? ObjectFieldIdListContainsArtifactId { get; set; }

    public string? OIFileIdColumnName { get; set; }

    public bool? OIFileIdMapped { get; set; }

    public string? OIFileTypeColumnName { get; set; }

    public OverlayBehavior OverlayBehavior { get; set; }

    [Required]
    public OverwriteModeEnum? OverwriteMode { get; set; }

    public string? ParentObjectIdSourceFieldName { get; set; }

    public string? RelativityPassword { get; set; }

    public string? RelativityUsername { get; set; }

    [Required]
    public string SelectedIdentifierFieldName { get; set; }
    public bool SendEmailOnLoadCompletion { get; set; }

    public long? StartRecordNumber { get; set; }

    public string? SupportedByViewerColumn { get; set; }

    public string? WebServiceURL { get; set; }

    [Required]
    [CopyToPropertyName($"CaseArtifactId")]
    public int? WorkspaceArtifactId { get; set; }

    /// <summary>
    /// Starts at NoAudit unless a caller picks another audit level.
    /// </summary>
    public ImportAuditLevel AuditLevel { get; set; } = ImportAuditLevel.NoAudit;


    internal static ImportAuditLevel FromRelImportAuditLevel(kCura.EDDS.WebAPI.BulkImportManagerBase.ImportAuditLevel importAuditLevel)
    {
        // A plain numeric cast: an input value with no matching local member is not rejected but
        // passes through as an unnamed enum value; the other From methods behave the same way.
        return (ImportAuditLevel)importAuditLevel;
    }

    internal static NativeFileCopyModeEnum FromRelNativeFileCopyModeEnum(ImportNativeFileCopyMode nativeFileCopyMode)
    {
        return (NativeFileCopyModeEnum)nativeFileCopyMode;
    }

    internal static OverlayBehavior FromRelOverlayBehavior(kCura.EDDS.WebAPI.BulkImportManagerBase.OverlayBehavior overlayBehavior)
    {
        return (OverlayBehavior)overlayBehavior;
    }

    internal static OverwriteModeEnum FromRelOverwriteModeEnum(OverwriteMode overwriteMode)
    {
        return (OverwriteModeEnum)overwriteMode;
    }
}
