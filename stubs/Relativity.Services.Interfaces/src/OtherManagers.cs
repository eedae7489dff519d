// Stand-in for the platform's field, document-file, keyword-search and workspace manager
// contracts (Relativity.Services.Interfaces.Field, .Document, Relativity.Services.Search,
// Relativity.Environment.V1.Workspace).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Relativity.Kepler.Services;
using Relativity.Kepler.Transport;

namespace Relativity.Services.Interfaces.Field.Models
{
	public class FieldResponse
	{
		public int ArtifactID { get; set; }
		public string Name { get; set; }
		public bool IsIdentifier { get; set; }
	}
}

namespace Relativity.Services.Interfaces.Field
{
	using Relativity.Services.Interfaces.Field.Models;

	[WebService("Field Manager")]
	public interface IFieldManager : IDisposable
	{
		Task<FieldResponse> ReadAsync(int workspaceID, int fieldID);
	}
}

namespace Relativity.Services.Interfaces.Document.Models
{
	public enum DocumentFileType
	{
		NativeFile,
		Image,
		Production
	}

	public class DocumentFile
	{
		public DocumentFileType FileType { get; set; }
		public string Filename { get; set; }
		public long Size { get; set; }
	}
}

namespace Relativity.Services.Interfaces.Document
{
	using Relativity.Services.Interfaces.Document.Models;

	[WebService("Document File Manager")]
	public interface IDocumentFileManager : IDisposable
	{
		Task<List<DocumentFile>> GetFileInfoAsync(int workspaceID, int documentID);

		Task<IKeplerStream> DownloadNativeFileAsync(int workspaceID, int documentID);
	}
}

namespace Relativity.Services.Search
{
	public class KeywordSearch
	{
		public int ArtifactID { get; set; }
		public string Name { get; set; }
	}

	[WebService("Keyword Search Manager")]
	public interface IKeywordSearchManager : IDisposable
	{
		Task<KeywordSearch> ReadSingleAsync(int workspaceArtifactID, int searchArtifactID);
	}
}

namespace Relativity.Environment.V1.Workspace.Models
{
	public class WorkspaceResponse
	{
		public int ArtifactID { get; set; }
		public string Name { get; set; }
	}
}

namespace Relativity.Environment.V1.Workspace
{
	using Relativity.Environment.V1.Workspace.Models;

	[WebService("Workspace Manager")]
	public interface IWorkspaceManager : IDisposable
	{
		Task<string> GetDefaultDownloadHandlerURLAsync();

		Task<WorkspaceResponse> ReadAsync(int workspaceID);
	}
}
