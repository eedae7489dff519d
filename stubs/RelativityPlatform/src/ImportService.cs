// Stand-in platform server: the cloud import service. A job gets a document configuration and
// data sources (a load file and an Opticon image file); once begun it reads each source's lines,
// loads them into the workspace and keeps one error per failed line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Relativity.Import.V1;
using Relativity.Import.V1.Models;
using Relativity.Import.V1.Models.Errors;
using Relativity.Import.V1.Models.Settings;
using Relativity.Import.V1.Models.Sources;

namespace RelativityPlatform
{
	public partial class PlatformServer
	{
		private sealed class ImportSource
		{
			public DataSourceSettings Settings;
			public DataSourceState State = DataSourceState.New;
			public List<ImportError> Errors = new List<ImportError>();
		}

		private sealed class ImportJob
		{
			public int WorkspaceId;
			public string ApplicationName;
			public ImportState State = ImportState.New;
			public ImportDocumentSettings Settings;
			public readonly Dictionary<Guid, ImportSource> Sources = new Dictionary<Guid, ImportSource>();
			public int Total, Imported, Errored;
		}

		private readonly Dictionary<Guid, ImportJob> _importJobs = new Dictionary<Guid, ImportJob>();

		private string HandleImportService(string httpMethod, string route, string query, string body)
		{
			// workspaces/{w}/import-jobs/{job}[/rest]
			var parts = route.Split('/');
			if (parts.Length < 4 || parts[0] != "workspaces" || parts[2] != "import-jobs")
			{
				throw new PlatformException(404, "No import service route " + route);
			}

			var workspace = Workspace(int.Parse(parts[1]));
			var jobId = Guid.Parse(parts[3]);
			var rest = string.Join("/", parts.Skip(4));
			var args = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
			if (rest == string.Empty && httpMethod == "POST")
			{
				_importJobs[jobId] = new ImportJob { WorkspaceId = workspace.ArtifactID, ApplicationName = args.Value<string>("applicationName") };
				return Json(Response.CreateForSuccess(jobId));
			}

			if (!_importJobs.TryGetValue(jobId, out var job) || job.WorkspaceId != workspace.ArtifactID)
			{
				throw new PlatformException(404, $"Import job {jobId} does not exist.");
			}

			switch (rest)
			{
				case "documents-configurations":
					job.Settings = args["importSettings"].ToObject<ImportDocumentSettings>();
					job.State = ImportState.Configured;
					return Json(Response.CreateForSuccess(jobId));
				case "begin":
					if (job.Settings == null || job.Sources.Count == 0)
					{
						return Json(new Response(jobId, false, "The job has no configuration or no data source.", "J.BEG.0001"));
					}

					job.State = ImportState.Inserting;
					Task.Run(() => RunImport(workspace, job));
					return Json(Response.CreateForSuccess(jobId));
				case "end":
				case "cancel":
					if (!new[] { ImportState.Completed, ImportState.Failed }.Contains(job.State))
					{
						job.State = rest == "cancel" ? ImportState.Canceled : ImportState.PendingCompletion_Inserting;
					}

					return Json(Response.CreateForSuccess(jobId));
				case "details":
					// In this stub, created-by and modified-by are always 0 and both times are the
					// moment of the call. The import service reports the job's own creator and
					// times.
					return Json(ValueResponse<ImportDetails>.CreateForSuccess(jobId, new ImportDetails(job.State, job.ApplicationName, 0, DateTime.UtcNow, 0, DateTime.UtcNow)));
				case "progress":
					return Json(ValueResponse<ImportProgress>.CreateForSuccess(jobId, new ImportProgress(job.Total, job.Imported, job.Errored)));
			}

			if (parts.Length >= 6 && parts[4] == "sources")
			{
				var sourceId = Guid.Parse(parts[5]);
				var sourceRest = string.Join("/", parts.Skip(6));
				if (sourceRest == string.Empty && httpMethod == "POST")
				{
					job.Sources[sourceId] = new ImportSource { Settings = args["dataSourceSettings"].ToObject<DataSourceSettings>() };
					return Json(Response.CreateForSuccess(jobId));
				}

				if (!job.Sources.TryGetValue(sourceId, out var source))
				{
					throw new PlatformException(404, $"Data source {sourceId} does not exist.");
				}

				if (sourceRest == "details")
				{
					// JobLevelErrors is always empty in this stub, while the import service lists
					// a data source's job-level errors there.
					return Json(ValueResponse<DataSourceDetails>.CreateForSuccess(jobId, new DataSourceDetails { State = source.State, DataSourceSettings = source.Settings, JobLevelErrors = new List<ImportError>() }));
				}

				if (sourceRest == "itemerrors")
				{
					var q = HttpUtility.ParseQueryString(query ?? string.Empty);
					var start = int.TryParse(q["start"], out var s) ? s : 0;
					var length = int.TryParse(q["length"], out var l) ? l : int.MaxValue;
					var page = source.Errors.Skip(start).Take(length).ToList();
					return Json(ValueResponse<ImportErrors>.CreateForSuccess(jobId, new ImportErrors(sourceId, page, source.Errors.Count, start, page.Count)));
				}
			}

			throw new PlatformException(404, "No import service route " + route);
		}

		private static string Json(object value)
		{
			return JsonConvert.SerializeObject(value);
		}

		private void RunImport(PlatformWorkspace workspace, ImportJob job)
		{
			// The whole import runs at once under the server lock, and progress and details calls
			// take the same lock. They wait until the import ends and never see counts in between,
			// unlike the import service, which reports progress as it goes.
			lock (_lock)
			{
				try
				{
					foreach (var source in job.Sources.Values)
					{
						source.State = DataSourceState.Inserting;
						if (source.Settings.Type == DataSourceType.Opticon)
						{
							LoadOpticon(workspace, job, source);
						}
						else
						{
							LoadLoadFile(workspace, job, source);
						}

						source.State = source.Errors.Count > 0 ? DataSourceState.CompletedWithItemErrors : DataSourceState.Completed;
					}

					job.State = ImportState.Completed;
				}
				catch (Exception)
				{
					foreach (var source in job.Sources.Values.Where(s => s.State == DataSourceState.Inserting))
					{
						source.State = DataSourceState.Failed;
					}

					job.State = ImportState.Failed;
				}
			}
		}

		private static List<(int Line, string Text)> SourceLines(DataSourceSettings settings)
		{
			var encoding = string.IsNullOrEmpty(settings.Encoding) ? Encoding.UTF8 : Encoding.GetEncoding(settings.Encoding);
			var lines = File.ReadAllText(settings.Path, encoding).Split('\n').Select((text, i) => (Line: i + 1, Text: text.TrimEnd('\r'))).ToList();
			var skip = Math.Max(settings.StartLine, 0) + (settings.FirstLineContainsColumnNames ? 1 : 0);
			return lines.Skip(skip).Where(l => l.Text.Length > 0).ToList();
		}

		private static string Resolve(DataSourceSettings settings, string path)
		{
			if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path))
			{
				return path;
			}

			return Path.Combine(settings.AbsoluteLocalFolderPath ?? Path.GetDirectoryName(settings.Path), path.TrimStart('\\', '/').Replace('\\', Path.DirectorySeparatorChar));
		}

		private static ImportError LineError(int line, string identifier, int column, string code, string message)
		{
			return new ImportError(line, identifier, new List<ErrorDetail> { new ErrorDetail(column, code, message, message, new Dictionary<string, string>()) });
		}

		private void LoadLoadFile(PlatformWorkspace workspace, ImportJob job, ImportSource source)
		{
			var settings = source.Settings;
			var import = job.Settings;
			var mappings = import.Fields?.FieldMappings ?? new FieldMapping[0];
			var identifierField = workspace.Fields.FirstOrDefault(f => f.ArtifactTypeId == 10 && (import.Overlay?.KeyField != null ? f.Name == import.Overlay.KeyField : f.Category == 2));
			var identifierMapping = mappings.FirstOrDefault(m => identifierField != null && string.Equals(m.Field, identifierField.Name, StringComparison.OrdinalIgnoreCase));
			var mode = import.Overlay?.Mode ?? OverlayMode.Append;
			var root = import.Folder?.RootFolderID > 0 ? import.Folder.RootFolderID : workspace.RootFolderID;
			foreach (var (line, text) in SourceLines(settings))
			{
				job.Total++;
				// A column delimiter inside quoted text still splits the cell here. The real
				// load-file reader keeps quoted text together as one cell.
				var cells = text.Split(settings.ColumnDelimiter).Select(c => c.Trim(settings.QuoteDelimiter).Replace(settings.NewLineDelimiter, '\n')).ToArray();
				string CellAt(int? index) => index.HasValue && index.Value >= 0 && index.Value < cells.Length ? cells[index.Value] : null;
				var identifier = CellAt(identifierMapping?.ColumnIndex);
				var error = LoadLine(workspace, import, mappings, identifierField, identifier, mode, root, CellAt, settings);
				if (error != null)
				{
					source.Errors.Add(LineError(line, identifier, error.Value.Column, error.Value.Code, error.Value.Message));
					job.Errored++;
				}
				else
				{
					job.Imported++;
				}
			}
		}

		private (int Column, string Code, string Message)? LoadLine(PlatformWorkspace workspace, ImportDocumentSettings import, FieldMapping[] mappings, PlatformField identifierField, string identifier,
			OverlayMode mode, int root, Func<int?, string> cellAt, DataSourceSettings settings)
		{
			if (identifierField == null || string.IsNullOrWhiteSpace(identifier))
			{
				return (-1, "S.LN.INT.0001", "The record has no value for the identifier field.");
			}

			var unknown = mappings.FirstOrDefault(m => m.Field != "Extracted Text" && workspace.Fields.All(f => !string.Equals(f.Name, m.Field, StringComparison.OrdinalIgnoreCase)));
			if (unknown != null)
			{
				return (unknown.ColumnIndex, "S.LN.INT.0002", $"The field '{unknown.Field}' does not exist in the workspace.");
			}

			var document = FindDocument(workspace, identifierField, identifier);
			if (document != null && mode == OverlayMode.Append)
			{
				return (-1, "S.LN.INT.0003", $"An item with identifier {identifier} already exists in the workspace.");
			}

			if (document == null && mode == OverlayMode.Overlay)
			{
				return (-1, "S.LN.INT.0004", $"No item with identifier {identifier} exists in the workspace to overlay.");
			}

			byte[] native = null;
			string nativePath = null;
			if (import.Native?.FilePathColumnIndex != null)
			{
				nativePath = Resolve(settings, cellAt(import.Native.FilePathColumnIndex));
				if (!string.IsNullOrEmpty(nativePath))
				{
					if (!File.Exists(nativePath))
					{
						return (import.Native.FilePathColumnIndex.Value, "S.LN.INT.0005", $"The native file {nativePath} does not exist.");
					}

					native = File.ReadAllBytes(nativePath);
				}
			}

			var values = new Dictionary<string, string>();
			foreach (var mapping in mappings)
			{
				var value = cellAt(mapping.ColumnIndex);
				if (mapping.ContainsFilePath && !string.IsNullOrEmpty(value))
				{
					var textPath = Resolve(settings, value);
					if (!File.Exists(textPath))
					{
						return (mapping.ColumnIndex, "S.LN.INT.0006", $"The text file {textPath} does not exist.");
					}

					value = File.ReadAllText(textPath);
				}

				values[workspace.Fields.FirstOrDefault(f => string.Equals(f.Name, mapping.Field, StringComparison.OrdinalIgnoreCase))?.Name ?? mapping.Field] = value;
			}

			if (document == null)
			{
				document = new PlatformDocument { ArtifactID = NewId(), FolderID = root };
				workspace.Documents.Add(document);
			}

			foreach (var value in values)
			{
				document.Values[value.Key] = value.Value;
			}

			if (import.Folder?.FolderPathColumnIndex != null)
			{
				document.FolderID = EnsureFolderPath(workspace, root, cellAt(import.Folder.FolderPathColumnIndex));
			}

			if (native != null)
			{
				var name = cellAt(import.Native.FileNameColumnIndex);
				document.NativeFileName = string.IsNullOrEmpty(name) ? Path.GetFileName(nativePath) : name;
				document.NativeContent = Convert.ToBase64String(native);
			}

			return null;
		}

		/// <summary>Opticon lines: PageID,Volume,ImagePath,DocumentBreak(Y),Box,Folder,PageCount.</summary>
		private void LoadOpticon(PlatformWorkspace workspace, ImportJob job, ImportSource source)
		{
			var identifierField = workspace.Fields.FirstOrDefault(f => f.ArtifactTypeId == 10 && f.Category == 2);
			PlatformDocument current = null;
			foreach (var (line, text) in SourceLines(source.Settings))
			{
				job.Total++;
				var cells = text.Split(',');
				var pageId = cells[0];
				if (cells.Length > 3 && string.Equals(cells[3], "Y", StringComparison.OrdinalIgnoreCase))
				{
					current = identifierField == null ? null : FindDocument(workspace, identifierField, pageId);
				}

				var path = Resolve(source.Settings, cells.Length > 2 ? cells[2] : null);
				string error = null;
				if (current == null)
				{
					error = $"No document in the workspace starts with page {pageId}.";
				}
				else if (string.IsNullOrEmpty(path) || !File.Exists(path))
				{
					error = $"The image file {path} does not exist.";
				}

				if (error != null)
				{
					source.Errors.Add(LineError(line, pageId, 2, "S.LN.IMG.0001", error));
					job.Errored++;
					continue;
				}

				current.Images.Add(new PlatformImage { PageID = pageId, Path = path });
				job.Imported++;
			}
		}
	}
}
