// Stand-in platform server: the service calls (workspace, object, folder, field, document-file and
// keyword-search managers) and the bulk import web API, answered from the data it holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using kCura.Relativity.ImportAPI.Wire;
using Newtonsoft.Json.Linq;
using Relativity.Services.Folder;
using Relativity.Services.Objects.DataContracts;

namespace RelativityPlatform
{
	public partial class PlatformServer
	{
		private object Call(PlatformUser user, string service, string method, JObject args)
		{
			int Int(string name) => args.Value<int>(name);
			switch (service + "/" + method)
			{
				case "Workspace Manager/GetDefaultDownloadHandlerURLAsync":
					return Data.DownloadHandlerURL;
				case "Workspace Manager/ReadAsync":
				{
					var workspace = Workspace(Int("workspaceID"));
					return new { workspace.ArtifactID, workspace.Name };
				}
				case "Object Manager/QuerySlimAsync":
				case "Object Manager/QueryAsync":
					return Query(Int("workspaceID"), args["request"].ToObject<QueryRequest>(), Int("start"), Int("length"), method == "QuerySlimAsync");
				case "Folder Manager/GetWorkspaceRootAsync":
					return ToFolder(Workspace(Int("workspaceArtifactID")), RootFolder(Workspace(Int("workspaceArtifactID"))));
				case "Folder Manager/GetChildrenAsync":
				{
					var workspace = Workspace(Int("workspaceID"));
					var parent = Int("artifactID");
					return workspace.Folders.Where(f => f.ParentID == parent).Select(f => ToFolder(workspace, f)).ToList();
				}
				case "Folder Manager/CreateSingleAsync":
				{
					var workspace = Workspace(Int("workspaceArtifactID"));
					var folder = args["folder"].ToObject<Folder>();
					var parent = folder.ParentFolder?.ArtifactID ?? 0;
					if (parent == 0)
					{
						parent = workspace.RootFolderID;
					}
					else if (parent != workspace.RootFolderID && workspace.Folders.All(f => f.ArtifactID != parent))
					{
						throw new PlatformException(400, $"Parent folder {parent} does not exist.");
					}

					if (string.IsNullOrWhiteSpace(folder.Name))
					{
						throw new PlatformException(400, "A folder needs a name.");
					}

					return EnsureFolderPath(workspace, parent, folder.Name.Replace('\\', '_').Replace('/', '_'));
				}
				case "Folder Manager/QueryAsync":
				{
					var workspace = Workspace(Int("workspaceArtifactID"));
					var condition = args["query"]?["Condition"]?.ToString();
					var found = workspace.Folders.Where(f => Matches(workspace, f.ArtifactID, condition, new Dictionary<string, object>
					{
						["Name"] = f.Name, ["Artifact ID"] = f.ArtifactID, ["Parent Artifact ID"] = f.ParentID
					})).ToList();
					var result = new FolderResultSet { Success = true, TotalCount = found.Count };
					// Only the first length folders come back and no query token is set, so the
					// rest can't be fetched; Relativity's Folder Manager hands back a token for
					// later pages.
					result.Results.AddRange(found.Take(Math.Max(Int("length"), 0)).Select(f => new FolderResult { Artifact = ToFolder(workspace, f) }));
					return result;
				}
				case "Field Manager/ReadAsync":
				{
					var field = Workspace(Int("workspaceID")).Fields.FirstOrDefault(f => f.ArtifactID == Int("fieldID")) ?? throw new PlatformException(404, $"Field {Int("fieldID")} does not exist.");
					return new { field.ArtifactID, field.Name, IsIdentifier = field.Category == 2 };
				}
				case "Document File Manager/GetFileInfoAsync":
				{
					var document = Document(Int("workspaceID"), Int("documentID"));
					var files = new List<object>();
					if (document.NativeContent != null || document.NativeLink != null)
					{
						files.Add(new { FileType = "NativeFile", Filename = document.NativeFileName, Size = NativeBytes(document).LongLength });
					}

					files.AddRange(document.Images.Select(i => new { FileType = "Image", Filename = Path.GetFileName(i.Path), Size = new FileInfo(i.Path).Exists ? new FileInfo(i.Path).Length : 0L }));
					return files;
				}
				case "Document File Manager/DownloadNativeFileAsync":
				{
					var document = Document(Int("workspaceID"), Int("documentID"));
					if (document.NativeContent == null && document.NativeLink == null)
					{
						throw new PlatformException(404, $"Document {document.ArtifactID} has no native file.");
					}

					return Convert.ToBase64String(NativeBytes(document));
				}
				case "Keyword Search Manager/ReadSingleAsync":
				{
					var search = Workspace(Int("workspaceArtifactID")).Searches.FirstOrDefault(s => s.ArtifactID == Int("searchArtifactID")) ?? throw new PlatformException(404, $"Search {Int("searchArtifactID")} does not exist.");
					return new { search.ArtifactID, search.Name };
				}
				case "Import API/LoginAsync":
					return user.Name;
				case "Import API/WorkspacesAsync":
					return Data.Workspaces.Select(w => new { w.ArtifactID, ArtifactTypeId = 8, w.Name, w.RootFolderID, RootArtifactID = w.RootFolderID, DownloadHandlerURL = Data.DownloadHandlerURL }).ToList();
				case "Import API/GetWorkspaceFieldsAsync":
					return Workspace(Int("workspaceArtifactID")).Fields.Where(f => f.ArtifactTypeId == Int("artifactTypeID"))
						.Select(f => new { f.ArtifactID, f.ArtifactTypeId, f.Name, FieldCategory = f.Category }).ToList();
				case "Import API/GetUploadableArtifactTypesAsync":
					return Workspace(Int("workspaceArtifactID")).ArtifactTypes;
				case "Import API/LoadNativesAsync":
					return LoadNatives(args["request"].ToObject<BulkLoadRequest>());
				case "Import API/LoadImagesAsync":
					return LoadImages(args["request"].ToObject<BulkLoadRequest>());
				default:
					throw new PlatformException(404, $"No method {method} on service {service}.");
			}
		}

		private PlatformDocument Document(int workspaceId, int documentId)
		{
			return Workspace(workspaceId).Documents.FirstOrDefault(d => d.ArtifactID == documentId) ?? throw new PlatformException(404, $"Document {documentId} does not exist.");
		}

		private static byte[] NativeBytes(PlatformDocument document)
		{
			return document.NativeContent != null ? Convert.FromBase64String(document.NativeContent) : File.ReadAllBytes(document.NativeLink);
		}

		private static PlatformFolder RootFolder(PlatformWorkspace workspace)
		{
			return workspace.Folders.FirstOrDefault(f => f.ArtifactID == workspace.RootFolderID) ?? new PlatformFolder { ArtifactID = workspace.RootFolderID, Name = workspace.Name };
		}

		private static Folder ToFolder(PlatformWorkspace workspace, PlatformFolder folder)
		{
			return new Folder { ArtifactID = folder.ArtifactID, Name = folder.Name, ParentFolder = folder.ParentID == 0 ? null : new FolderRef(folder.ParentID) };
		}

		private object Query(int workspaceId, QueryRequest request, int start, int length, bool slim)
		{
			var candidates = new List<(int Id, Dictionary<string, object> Props)>();
			PlatformWorkspace workspace = null;
			var typeName = request.ObjectType?.Name;
			var typeId = request.ObjectType?.ArtifactTypeID ?? 0;
			if (string.Equals(typeName, "Workspace", StringComparison.OrdinalIgnoreCase) || typeId == 8)
			{
				candidates.AddRange(Data.Workspaces.Select(w => (w.ArtifactID, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["Name"] = w.Name, ["Artifact ID"] = w.ArtifactID })));
			}
			else
			{
				workspace = Workspace(workspaceId);
				if (typeId == 10 || string.Equals(typeName, "Document", StringComparison.OrdinalIgnoreCase))
				{
					candidates.AddRange(workspace.Documents.Select(d =>
					{
						var props = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["Artifact ID"] = d.ArtifactID, ["File Name"] = d.NativeFileName };
						foreach (var value in d.Values)
						{
							props[value.Key] = value.Value;
						}

						return (d.ArtifactID, props);
					}));
				}
				else if (typeId == 14 || string.Equals(typeName, "Field", StringComparison.OrdinalIgnoreCase))
				{
					candidates.AddRange(workspace.Fields.Select(f => (f.ArtifactID, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
					{
						["Name"] = f.Name, ["Artifact ID"] = f.ArtifactID, ["Is Identifier"] = f.Category == 2,
						["Object Type Artifact Type ID"] = f.ArtifactTypeId,
						["Object Type"] = workspace.ArtifactTypes.FirstOrDefault(t => t.ID == f.ArtifactTypeId)?.Name
					})));
				}
				else if (string.Equals(typeName, "Search", StringComparison.OrdinalIgnoreCase))
				{
					candidates.AddRange(workspace.Searches.Select(s => (s.ArtifactID, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["Name"] = s.Name, ["Artifact ID"] = s.ArtifactID })));
				}
				else
				{
					throw new PlatformException(400, $"Object type {typeName ?? typeId.ToString()} is not known.");
				}
			}

			var found = candidates.Where(c => Matches(workspace, c.Id, request.Condition, c.Props) && Matches(workspace, c.Id, request.RowCondition, c.Props)).ToList();
			var page = found.Skip(Math.Max(start - 1, 0)).Take(Math.Max(length, 0)).ToList();
			var fields = (request.Fields ?? Enumerable.Empty<FieldRef>()).Select(f => f.Name).ToList();
			if (slim)
			{
				var result = new QueryResultSlim { TotalCount = found.Count, ResultCount = page.Count, CurrentStartIndex = start };
				result.Objects.AddRange(page.Select(c => new RelativityObjectSlim { ArtifactID = c.Id, Values = fields.Select(f => WireValue(c.Props, f)).ToList() }));
				return result;
			}

			var full = new QueryResult { TotalCount = found.Count, ResultCount = page.Count, CurrentStartIndex = start };
			// Objects here carry only ArtifactID and Name, unlike Relativity's Object Manager
			// QueryAsync, which also fills in the values of the requested fields.
			full.Objects.AddRange(page.Select(c => new RelativityObject { ArtifactID = c.Id, Name = c.Props.TryGetValue("Name", out var name) ? name?.ToString() : null }));
			return full;
		}

		private static object WireValue(Dictionary<string, object> props, string field)
		{
			if (!props.TryGetValue(field, out var value))
			{
				return null;
			}

			return value is string text && bool.TryParse(text, out var flag) ? flag : value;
		}

		private static readonly Regex Clause = new Regex(@"^'(?<name>[^']+)'\s*(?<op>==|IN\s+SAVEDSEARCH)\s*(?<value>.+)$", RegexOptions.IgnoreCase);

		/// <summary>Conditions of clauses "'Name' == value" and "'ArtifactId' IN SAVEDSEARCH n", joined by AND.</summary>
		private static bool Matches(PlatformWorkspace workspace, int id, string condition, Dictionary<string, object> props)
		{
			if (string.IsNullOrWhiteSpace(condition))
			{
				return true;
			}

			// Parentheses are replaced by spaces, so any grouping in the condition is lost;
			// Relativity's query conditions honour nested groups.
			foreach (var part in Regex.Split(condition.Replace("(", " ").Replace(")", " "), @"\s+AND\s+", RegexOptions.IgnoreCase))
			{
				var match = Clause.Match(part.Trim());
				if (!match.Success)
				{
					throw new PlatformException(400, "The condition is not valid: " + part.Trim());
				}

				var value = match.Groups["value"].Value.Trim().Trim('\'');
				if (match.Groups["op"].Value.StartsWith("IN", StringComparison.OrdinalIgnoreCase))
				{
					var search = workspace?.Searches.FirstOrDefault(s => s.ArtifactID.ToString() == value) ?? throw new PlatformException(400, $"Saved search {value} does not exist.");
					if (!search.DocumentIDs.Contains(id))
					{
						return false;
					}

					continue;
				}

				var name = match.Groups["name"].Value;
				var key = name.Replace(" ", string.Empty).Equals("ArtifactId", StringComparison.OrdinalIgnoreCase) ? "Artifact ID" : name;
				if (!props.TryGetValue(key, out var actual) || !string.Equals(Convert.ToString(actual), value, StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
			}

			return true;
		}

		private BulkLoadResult LoadNatives(BulkLoadRequest request)
		{
			var workspace = Workspace(request.CaseArtifactId);
			var identifierField = workspace.Fields.FirstOrDefault(f => string.Equals(f.Name, request.SelectedIdentifierFieldName, StringComparison.OrdinalIgnoreCase))
				?? throw new PlatformException(400, $"The identifier field '{request.SelectedIdentifierFieldName}' does not exist in workspace {workspace.ArtifactID}.");
			var destination = DestinationFolder(workspace, request.DestinationFolderArtifactID);
			var result = new BulkLoadResult();
			foreach (var column in request.Records.FirstOrDefault()?.Keys ?? Enumerable.Empty<string>())
			{
				var field = workspace.Fields.FirstOrDefault(f => f.ArtifactTypeId == request.ArtifactTypeId && string.Equals(f.Name, column, StringComparison.OrdinalIgnoreCase));
				if (field != null)
				{
					result.FieldMap[column] = field.Name;
				}
			}

			long row = 0;
			foreach (var record in request.Records)
			{
				row++;
				var identifier = Cell(record, identifierField.Name);
				var rowResult = new BulkLoadRowResult { RowNumber = row, Identifier = identifier };
				result.Rows.Add(rowResult);
				rowResult.Error = LoadNative(workspace, request, record, identifierField, identifier, destination, result);
			}

			return result;
		}

		private string LoadNative(PlatformWorkspace workspace, BulkLoadRequest request, Dictionary<string, string> record, PlatformField identifierField, string identifier, int destination, BulkLoadResult result)
		{
			if (string.IsNullOrWhiteSpace(identifier))
			{
				return $"The identifier field '{identifierField.Name}' is empty.";
			}

			var document = FindDocument(workspace, identifierField, identifier);
			if (document != null && request.OverwriteMode == 0)
			{
				return $"An item with identifier {identifier} already exists in the workspace.";
			}

			if (document == null && request.OverwriteMode == 1)
			{
				return $"No item with identifier {identifier} exists in the workspace to overlay.";
			}

			string nativePath = null;
			byte[] nativeBytes = null;
			if (request.NativeFileCopyMode != 0 && !string.IsNullOrEmpty(request.NativeFilePathSourceFieldName))
			{
				nativePath = Cell(record, request.NativeFilePathSourceFieldName);
				if (!string.IsNullOrEmpty(nativePath))
				{
					if (!File.Exists(nativePath))
					{
						return $"The native file {nativePath} does not exist.";
					}

					if (request.NativeFileCopyMode == 1)
					{
						nativeBytes = File.ReadAllBytes(nativePath);
					}
				}
			}

			if (document == null)
			{
				document = new PlatformDocument { ArtifactID = NewId(), FolderID = destination };
				workspace.Documents.Add(document);
			}

			if (!string.IsNullOrEmpty(request.FolderPathSourceFieldName) && record.ContainsKey(request.FolderPathSourceFieldName))
			{
				document.FolderID = EnsureFolderPath(workspace, destination, Cell(record, request.FolderPathSourceFieldName));
			}

			foreach (var entry in result.FieldMap)
			{
				var value = Cell(record, entry.Key);
				document.Values[entry.Value] = value;
				result.MetadataBytes += (value ?? string.Empty).Length;
			}

			if (!string.IsNullOrEmpty(nativePath))
			{
				var name = string.IsNullOrEmpty(request.FileNameColumn) ? null : Cell(record, request.FileNameColumn);
				document.NativeFileName = string.IsNullOrEmpty(name) ? Path.GetFileName(nativePath) : name;
				document.NativeContent = nativeBytes == null ? null : Convert.ToBase64String(nativeBytes);
				document.NativeLink = nativeBytes == null ? nativePath : null;
				result.FileBytes += nativeBytes?.LongLength ?? 0;
			}

			return null;
		}

		private BulkLoadResult LoadImages(BulkLoadRequest request)
		{
			var workspace = Workspace(request.CaseArtifactId);
			var identifierField = workspace.Fields.FirstOrDefault(f => string.Equals(f.Name, request.DocumentIdentifierField, StringComparison.OrdinalIgnoreCase))
				?? throw new PlatformException(400, $"The identifier field '{request.DocumentIdentifierField}' does not exist in workspace {workspace.ArtifactID}.");
			var destination = DestinationFolder(workspace, request.DestinationFolderArtifactID);
			var result = new BulkLoadResult();
			long row = 0;
			foreach (var record in request.Records)
			{
				row++;
				var identifier = Cell(record, identifierField.Name);
				var rowResult = new BulkLoadRowResult { RowNumber = row, Identifier = identifier };
				result.Rows.Add(rowResult);
				var path = Cell(record, request.FileLocationField);
				var document = string.IsNullOrWhiteSpace(identifier) ? null : FindDocument(workspace, identifierField, identifier);
				if (string.IsNullOrWhiteSpace(identifier))
				{
					rowResult.Error = $"The identifier field '{identifierField.Name}' is empty.";
				}
				else if (string.IsNullOrEmpty(path) || !File.Exists(path))
				{
					rowResult.Error = $"The image file {path} does not exist.";
				}
				else if (document == null && request.OverwriteMode == 1)
				{
					rowResult.Error = $"No item with identifier {identifier} exists in the workspace to overlay.";
				}
				else
				{
					if (document == null)
					{
						document = new PlatformDocument { ArtifactID = NewId(), FolderID = destination };
						document.Values[identifierField.Name] = identifier;
						workspace.Documents.Add(document);
					}

					document.Images.Add(new PlatformImage { PageID = Cell(record, request.BatesNumberField) ?? identifier, Path = path });
					result.FileBytes += new FileInfo(path).Length;
				}
			}

			return result;
		}

		private static PlatformDocument FindDocument(PlatformWorkspace workspace, PlatformField identifierField, string identifier)
		{
			return workspace.Documents.FirstOrDefault(d => d.Values.TryGetValue(identifierField.Name, out var value) && value == identifier);
		}

		/// <summary>Folder 0 stands for the workspace's root folder; any other must exist.</summary>
		private static int DestinationFolder(PlatformWorkspace workspace, int folderId)
		{
			if (folderId == 0 || folderId == workspace.RootFolderID)
			{
				return workspace.RootFolderID;
			}

			return workspace.Folders.Any(f => f.ArtifactID == folderId) ? folderId : throw new PlatformException(400, $"Destination folder {folderId} does not exist.");
		}

		private static string Cell(Dictionary<string, string> record, string column)
		{
			if (column == null)
			{
				return null;
			}

			var key = record.Keys.FirstOrDefault(k => string.Equals(k, column, StringComparison.OrdinalIgnoreCase));
			return key == null ? null : record[key];
		}
	}
}
