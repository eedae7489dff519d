// Stand-in platform: what it holds. Given as JSON at start (or built by a caller), and changed by
// imports and folder calls.
using System.Collections.Generic;

namespace RelativityPlatform
{
	public class PlatformUser
	{
		public string Name { get; set; }
		public string Password { get; set; }
		public int ArtifactID { get; set; }
	}

	public class OAuthClient
	{
		public string ClientId { get; set; }
		public string ClientSecret { get; set; }
	}

	public class PlatformField
	{
		public int ArtifactID { get; set; }
		public string Name { get; set; }
		/// <summary>Field category number (Generic 0, Identifier 2, ...).</summary>
		public int Category { get; set; }
		public int ArtifactTypeId { get; set; } = 10;
	}

	public class PlatformFolder
	{
		public int ArtifactID { get; set; }
		public string Name { get; set; }
		public int ParentID { get; set; }
	}

	public class PlatformImage
	{
		public string PageID { get; set; }
		public string Path { get; set; }
	}

	public class PlatformDocument
	{
		public int ArtifactID { get; set; }
		public int FolderID { get; set; }
		public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
		public string NativeFileName { get; set; }
		/// <summary>Copied native content (base64), or null when only linked.</summary>
		public string NativeContent { get; set; }
		public string NativeLink { get; set; }
		public List<PlatformImage> Images { get; set; } = new List<PlatformImage>();
	}

	public class PlatformSearch
	{
		public int ArtifactID { get; set; }
		public string Name { get; set; }
		public List<int> DocumentIDs { get; set; } = new List<int>();
	}

	public class PlatformArtifactType
	{
		public int ID { get; set; }
		public string Name { get; set; }
	}

	public class PlatformWorkspace
	{
		public int ArtifactID { get; set; }
		public string Name { get; set; }
		public int RootFolderID { get; set; }
		public List<PlatformArtifactType> ArtifactTypes { get; set; } = new List<PlatformArtifactType> { new PlatformArtifactType { ID = 10, Name = "Document" } };
		public List<PlatformField> Fields { get; set; } = new List<PlatformField>();
		public List<PlatformFolder> Folders { get; set; } = new List<PlatformFolder>();
		public List<PlatformDocument> Documents { get; set; } = new List<PlatformDocument>();
		public List<PlatformSearch> Searches { get; set; } = new List<PlatformSearch>();
	}

	public class PlatformData
	{
		public List<PlatformUser> Users { get; set; } = new List<PlatformUser>();
		public List<OAuthClient> OAuthClients { get; set; } = new List<OAuthClient>();
		public List<PlatformWorkspace> Workspaces { get; set; } = new List<PlatformWorkspace>();
		public string DownloadHandlerURL { get; set; } = "Relativity.Distributed";
	}
}
