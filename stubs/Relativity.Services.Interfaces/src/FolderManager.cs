// Stand-in for the platform's Folder Manager contract (Relativity.Services.Folder) with the query
// and user reference types it uses (Relativity.Services, Relativity.Services.User).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Relativity.Kepler.Services;

namespace Relativity.Services
{
	public class Query
	{
		public string Condition { get; set; }
	}
}

namespace Relativity.Services.User
{
	public class UserRef
	{
		public int ArtifactID { get; set; }
		public string Name { get; set; }
	}
}

namespace Relativity.Services.Folder
{
	using Relativity.Services.User;

	public class FolderRef
	{
		public FolderRef()
		{
		}

		public FolderRef(int artifactID)
		{
			ArtifactID = artifactID;
		}

		public int ArtifactID { get; set; }
	}

	public class Folder
	{
		public int ArtifactID { get; set; }
		public string Name { get; set; }
		public FolderRef ParentFolder { get; set; }
		public UserRef SystemCreatedBy { get; set; }
		public DateTime SystemCreatedOn { get; set; }
		public UserRef SystemLastModifiedBy { get; set; }
		public DateTime SystemLastModifiedOn { get; set; }
	}

	public class FolderResult
	{
		public Folder Artifact { get; set; }
	}

	public class FolderResultSet
	{
		public bool Success { get; set; }
		public string Message { get; set; }
		public int TotalCount { get; set; }
		public List<FolderResult> Results { get; set; } = new List<FolderResult>();
	}

	[WebService("Folder Manager")]
	public interface IFolderManager : IDisposable
	{
		Task<List<Folder>> GetChildrenAsync(int workspaceID, int artifactID);

		Task<int> CreateSingleAsync(int workspaceArtifactID, Folder folder);

		Task<Folder> GetWorkspaceRootAsync(int workspaceArtifactID);

		Task<FolderResultSet> QueryAsync(int workspaceArtifactID, Query query, int length);
	}
}
