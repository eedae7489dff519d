// Stand-in for the bulk import client's enums (kCura.EDDS.WebAPI.BulkImportManagerBase,
// kCura.Relativity.DataReaderClient, kCura.Relativity.ImportAPI.Enumeration).
namespace kCura.EDDS.WebAPI.BulkImportManagerBase
{
	public enum ImportAuditLevel
	{
		FullAudit = 0,
		NoSnapshot = 1,
		NoAudit = 2
	}

	public enum OverlayBehavior
	{
		UseRelativityDefaults = 0,
		MergeAll = 1,
		ReplaceAll = 2
	}
}

namespace kCura.Relativity.DataReaderClient
{
	public enum OverwriteModeEnum
	{
		Append = 0,
		Overlay = 1,
		AppendOverlay = 2
	}

	public enum NativeFileCopyModeEnum
	{
		DoNotImportNativeFiles = 0,
		CopyFiles = 1,
		SetFileLinks = 2
	}
}

namespace kCura.Relativity.ImportAPI.Enumeration
{
	public enum FieldCategoryEnum
	{
		Generic = 0,
		FullText = 1,
		Identifier = 2,
		Reflected = 3,
		Comments = 4,
		Relational = 5,
		ProductionMarker = 6,
		AutoCreate = 7,
		FileSize = 8,
		FolderName = 9,
		FileInfo = 10,
		ParentArtifact = 11,
		MarkupSetMarker = 12,
		GenericSystem = 13,
		MultiReflected = 14,
		Batch = 15
	}
}
