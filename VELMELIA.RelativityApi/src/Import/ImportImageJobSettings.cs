using VELMELIA.RelativityApi.Common.Enums;
using VELMELIA.RelativityApi.Utilities;
using System;
using System.Collections.Generic;
using System.Text;

namespace VELMELIA.RelativityApi.Import
{
    /// <summary>
    /// Settings copied by PropertyTransfer onto the platform image job settings. Properties without
    /// a same-named target are only logged.
    /// </summary>
    public class ImportImageJobSettings
    {
        /// <summary>
        /// These converters cast by number, so the library enums must keep the same underlying
        /// values as the platform enums.
        /// </summary>
        internal static ImportAuditLevel FromRelImportAuditLevel(kCura.EDDS.WebAPI.BulkImportManagerBase.ImportAuditLevel importAuditLevel)
        {
            return (ImportAuditLevel)importAuditLevel;
        }

        internal static NativeFileCopyModeEnum FromRelNativeFileCopyModeEnum(kCura.Relativity.DataReaderClient.NativeFileCopyModeEnum nativeFileCopyMode)
        {
            return (Common.Enums.NativeFileCopyModeEnum)nativeFileCopyMode;
        }

        internal static OverlayBehavior FromRelOverlayBehavior(kCura.EDDS.WebAPI.BulkImportManagerBase.OverlayBehavior overlayBehavior)
        {
            return (OverlayBehavior)overlayBehavior;
        }

        internal static OverwriteModeEnum FromRelOverwriteModeEnum(kCura.Relativity.DataReaderClient.OverwriteModeEnum overwriteMode)
        {
            return (OverwriteModeEnum)overwriteMode;
        }

        /// <summary>
        /// Defaults to no auditing unless the caller changes it.
        /// </summary>
        public ImportAuditLevel AuditLevel { get; set; } = ImportAuditLevel.NoAudit;

        public bool Billable { get; set; } = true;

        public string ApplicationName { get; set; }

        public int ArtifactTypeId { get; set; }

        // Set true if you are bulk loading image files before loading native files and want Re-IXVARO to assign corresponding Document artifact ID(s) to use for image file naming. Otherwise, false.
        public bool AutoNumberImages { get; set; }

        // For a Bates-numbered document set, use this property to identify a standard Bates number field or a document identifier. Re-IXVARO uses the field you specify if there is a conflict between the image file name and this field's
        // value.
        public string BatesNumberField { get; set; }

        public int BeginBatesFieldArtifactID { get; set; }

        public string DataGridIDColumnName { get; set; }

        /// <summary>
        /// This is an int?, so Required takes effect and it must be set. The int property with the
        /// same name differing only in case maps to the same target and reads and writes this
        /// value.
        /// </summary>
        [Required]
        public int? DestinationFolderArtifactId { get; set; }

        /// <summary>
        /// This is an int view of DestinationFolderArtifactId, so copying it passes on the same
        /// value; it reads 0 while that is unset.
        /// </summary>
        public int DestinationFolderArtifactID { get => DestinationFolderArtifactId ?? 0; set => DestinationFolderArtifactId = value; }

        // Set true if you would like to override the encoding check of the extracted text.
        public bool? DisableExtractedTextEncodingCheck { get; set; }

        // Set true for large loads to prevent locking problems. If true, Relativity does not check the existence of the image files specified in the metadata file. Otherwise, false.
        public bool? DisableImageLocationValidation { get; set; }

        // Set true if you are doing a large (over 50,000 images) load. In a large load, Relativity uses the metadata file to determine the file extension. Otherwise, set to false to have Relativity check that image extensions are types
        // that you allow to load into your workspace.
        public bool? DisableImageTypeValidation { get; set; }

        // If true, bypasses security checks. If false or not specified, performs security checks.
        public bool DisableUserSecurityCheck { get; set; }

        // Set a value that to identify the document identifier field. Re-IXVARO uses this value for the document identifier (unless you select Auto-numbered images or Use alternate DocID as the identifier). The system allows mixed
        // case and special characters.
        [Required]
        public string DocumentIdentifierField { get; set; }

        // Specify the encoding for the extracted text files you will load into Relativity.
        public Encoding ExtractedTextEncoding { get; set; }

        // Set true if the extracted or OCR text field contains the path to the document's corresponding text. If false, the ExtractedTextFieldContainsFilePath field contains text, not a path.
        [Required]
        public bool? ExtractedTextFieldContainsFilePath { get; set; } = false;

        // Set the path to the directory containing images you are loading. This can be a UNC path or the directory portion of a URL.
        [Required]
        public string FileLocationField { get; set; }

        // Set true if you are bulk loading images you produced. In this case, the destination folder and begin Bates fields are populated with the corresponding values for a particular production set. Otherwise, false.
        public bool ForProduction { get; set; }

        // The field in the workspace that is the document identifier. Supply the field's artifact ID.
        [Required]
        public int? IdentityFieldId { get; set; }

        public string ImageFilePathSourceFieldName { get; set; }

        public bool LoadImportedFullTextFromServer { get; set; }

        /// <summary>
        /// When this is null, the job's own default is left in place.
        /// </summary>
        public int? MaximumErrorCount { get; set; }

        public bool MoveDocumentsInAppendOverlayMode { get; set; }

        // Set NativeFileCopyModeEnum value. The options are:
        // CopyFiles default copy native files to the Document Repository managed by the Web API across.
        // CopyFilesFromRepository copy native files from the FileRepository. This value applies when the source file location is network drive.
        // DoNotImportNativeFiles omit native files from the MetadataOnly import. This value applies to an overlay only.
        [Required]
        public NativeFileCopyModeEnum? NativeFileCopyMode { get; set; }

        public IList<int> ObjectFieldIdListContainsArtifactId { get; set; }

        // The overlay behavior you specify when using custom identifiers to overlay documents. The OverlayBehavior types are:
        // ForceOverlay for overwriting a record even if the document identifier of the original document is different than the document identifier in the load file.
        // DefaultBehavior for using the overlay behavior selected in the UI.
        // MergeAll associates the object with all documents retrieved in the query.
        // UseRelativityDefaults Relativity uses the user interface settings to update records.
        // ReplaceAll Relativity replaces object values with new values. This behavior deletes existing associations in an object field and then adds new values.
        public OverlayBehavior OverlayBehavior { get; set; }

        // Overlay behavior when overwriting documents. The options are:
        // None (Append Only)
        // Overlay
        // Replace Full Text Only
        [Required]
        public OverwriteModeEnum? OverwriteMode { get; set; }

        public string ParentObjectIdSourceFieldName { get; set; }

        public int ProductionArtifactID { get; set; }

        public string RelativityPassword { get; set; }

        public string RelativityUsername { get; set; }

        [Required]
        public string SelectedIdentifierFieldName { get; set; }

        // Set true if you would like to send an email when loading has been completed; otherwise set it to false.
        public bool SendEmailOnLoadCompletion { get; set; }

        // The starting record number to upload images.
        public Nullable<long> StartRecordNumber { get; set; }

        public string WebServiceURL { get; set; }

        /// <summary>
        /// The workspace id goes to the job's CaseArtifactId property.
        /// </summary>
        [Required]
        [CopyToPropertyName("CaseArtifactId")]
        public int? WorkspaceArtifactId { get; set; }
    }
}
