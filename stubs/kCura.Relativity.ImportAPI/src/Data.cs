// Stand-in for the bulk import client's data types (kCura.Relativity.ImportAPI.Data) and the wire
// contract the stand-in uses to reach the platform's web API (kCura.Relativity.ImportAPI.Wire).
using System.Collections.Generic;
using System.Threading.Tasks;
using kCura.Relativity.ImportAPI.Enumeration;
using Relativity.Kepler.Services;

namespace kCura.Relativity.ImportAPI.Data
{
	public class Workspace
	{
		public int ArtifactID { get; set; }
		public int ArtifactTypeId { get; set; }
		public string DocumentPath { get; set; }
		public string DownloadHandlerURL { get; set; }
		public int MatterArtifactID { get; set; }
		public string Name { get; set; }
		public int ParentArtifactID { get; set; }
		public int RootArtifactID { get; set; }
		public int RootFolderID { get; set; }
		public int StatusCodeArtifactID { get; set; }
	}

	public class Field
	{
		public int ArtifactID { get; set; }
		public int ArtifactTypeId { get; set; }
		public string Name { get; set; }
		public FieldCategoryEnum FieldCategory { get; set; }
	}

	public class ArtifactType
	{
		public int ID { get; set; }
		public string Name { get; set; }
	}
}

namespace kCura.Relativity.ImportAPI.Wire
{
	using kCura.Relativity.ImportAPI.Data;

	/// <summary>What one bulk load sends: the job's settings and the records its data source gave.</summary>
	public class BulkLoadRequest
	{
		public int CaseArtifactId { get; set; }
		public int ArtifactTypeId { get; set; }
		public int DestinationFolderArtifactID { get; set; }
		public string SelectedIdentifierFieldName { get; set; }
		public int OverwriteMode { get; set; }
		public int NativeFileCopyMode { get; set; }
		public string NativeFilePathSourceFieldName { get; set; }
		public string FolderPathSourceFieldName { get; set; }
		public string FileNameColumn { get; set; }
		public string DocumentIdentifierField { get; set; }
		public string BatesNumberField { get; set; }
		public string FileLocationField { get; set; }
		public List<Dictionary<string, string>> Records { get; set; } = new List<Dictionary<string, string>>();
	}

	public class BulkLoadRowResult
	{
		public long RowNumber { get; set; }
		public string Identifier { get; set; }
		/// <summary>Null when the row was loaded.</summary>
		public string Error { get; set; }
	}

	public class BulkLoadResult
	{
		public List<BulkLoadRowResult> Rows { get; set; } = new List<BulkLoadRowResult>();
		public Dictionary<string, string> FieldMap { get; set; } = new Dictionary<string, string>();
		public long FileBytes { get; set; }
		public long MetadataBytes { get; set; }
	}

	[WebService("Import API")]
	public interface IImportWebApi : System.IDisposable
	{
		Task<string> LoginAsync();

		Task<List<Workspace>> WorkspacesAsync();

		Task<List<Field>> GetWorkspaceFieldsAsync(int workspaceArtifactID, int artifactTypeID);

		Task<List<ArtifactType>> GetUploadableArtifactTypesAsync(int workspaceArtifactID);

		Task<BulkLoadResult> LoadNativesAsync(BulkLoadRequest request);

		Task<BulkLoadResult> LoadImagesAsync(BulkLoadRequest request);
	}
}
