/*
 * Lets a client configure and start a job that moves data from an IXVARO export into a Relativity
 * workspace, and manage the field mapping templates such a job uses. Templates pass through the
 * template manager: they are built from a request's mappings, written to a chosen path or returned
 * as a download, read back from a file or from text, and remembered as the last-used template per
 * workspace and case. Starting a job stores the last-used template and the job settings before
 * handing the configuration to the job queuer, so the exportconfiguration and settings endpoints
 * can later return them. Actions log what they received and turn any exception into a bare error
 * status, and most also log their elapsed time at debug level.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Api.Jobs.Relativity;
using DiscoveryPortal.Api.Ixvaro;
using DiscoveryPortal.Api.Relativity;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Templates.IxvaroToRelativity;

using VELMELIA.Logging;
using RelativityField = DiscoveryPortal.Api.Relativity.RelativityField;
using FieldIdMapping = DiscoveryPortal.Api.Jobs.FieldIdMapping<DiscoveryPortal.Api.Ixvaro.IxvaroField, DiscoveryPortal.Api.Relativity.RelativityField>;

// ReSharper disable RouteTemplates.ControllerRoutePrefixNotResolved
// ReSharper disable RouteTemplates.MethodRouteProvidesExtraParameters
namespace DiscoveryPortal.Api.Jobs.IxvaroToRelativity
{
	/// <summary>
	/// Each action's Route is appended to this prefix, so for example GetFileCounts answers POST
	/// api/jobs/ixvaro/relativity/filecounts.
	/// </summary>
	[RoutePrefix("api/jobs/ixvaro/relativity")]
	public sealed class IxvaroToRelativityJobController : PortalController
	{
		/// <summary>
		/// Builds templates, reads and writes them as files or text, and keeps the last-used
		/// template per workspace and case.
		/// </summary>
		readonly IxvaroToRelativityConfigurationSettingsTemplateManager fieldMappingTemplateManager;
		readonly IJobQueuer jobQueuer;
		readonly IxvaroManager ixvaroManager;
		readonly RelativityManager relativity;
		readonly IxvaroToRelativitySettingsManager settingsManager;

		/// <summary>
		/// The five collaborators are stored exactly as passed, with no null checks, so a missing
		/// one only shows up when an action uses it.
		/// </summary>
		public IxvaroToRelativityJobController(
			IxvaroToRelativitySettingsManager settingsManager
			, IxvaroToRelativityConfigurationSettingsTemplateManager fieldMappingTemplateManager
			, IxvaroManager ixvaroManager
			, RelativityManager relativity
			, IJobQueuer jobQueuer
			)
		{
			this.settingsManager = settingsManager;
			this.fieldMappingTemplateManager = fieldMappingTemplateManager;
			this.ixvaroManager = ixvaroManager;
			this.relativity = relativity;
			this.jobQueuer = jobQueuer;
		}

		/// <summary>
		/// The whole sequence runs in one try block: convert the request, store the template, store
		/// the settings, queue the job. Success answers 201 Created with no body, and any exception
		/// answers 400.
		/// </summary>
		[HttpPost][Route("")]
		public IHttpActionResult BeginIxvaroToRelativityJob([FromBody] IxvaroToRelativityJobRequest request)
		{
			var stopwatch = new Stopwatch();
			try
			{
				stopwatch.Start();

				// The exportJob flag is set here but not in GetFileCounts, which converts the same
				// request type with the default.
				var config = request.ToApi(exportJob: true);
				// MappedFields is replaced by whatever SaveLastUsedTemplate returns, so the queued
				// job uses the mappings as the template manager stored them rather than the raw
				// request list.
				config.MappedFields = fieldMappingTemplateManager.SaveLastUsedTemplate(config.RelativityWorkspaceId, config.IxvaroCaseId, config.MappedFields, request.IxvaroRelativityConfiguration);

				Log.Info($"{config}");

				// Stored under the workspace, case and export triple, which is the key
				// GetRelativityConfiguration later reads back.
				this.settingsManager.SaveRelativityJobConfiguration(
					config.RelativityWorkspaceId
					, config.IxvaroCaseId
					, config.IxvaroExportId
					, request.IxvaroRelativityConfiguration
					);

				// Queuing comes last, so if either save throws, no job is queued. If queuing
				// itself throws, the saved template and settings stay in place while the caller
				// still gets 400.
				this.jobQueuer.Queue(config);

				return this.StatusCode(HttpStatusCode.Created);
			}
			catch (Exception ex)
			{
				Log.Error($"Failed to queue up IXVARO to Relativity job, error: {ex.ToLogMessage()}");
				return this.BadRequest();
			}
			finally
			{
				// Runs on both the success and failure paths, so failed requests are timed as
				// well.
				stopwatch.Stop();
				Log.Debug($"{nameof(IxvaroToRelativityJobController)}.{nameof(this.BeginIxvaroToRelativityJob)}() completed in {stopwatch.ElapsedMilliseconds}ms.");
			}
		}

		/// <summary>
		/// Builds a template from the request and returns it as a file attachment without storing
		/// it as last-used.
		/// </summary>
		[HttpPost][Route("fieldmap/template/download")]
		public IHttpActionResult ExportTemplateToDownload([FromBody] ExportTemplateToDownloadRequest request)
		{
			Log.Info(request.ToString());

			var stopwatch = new Stopwatch();
			try
			{
				stopwatch.Start();

				// Create a temp file to get the proper path for the platform.
				// We'll overwrite the file later, but this gives us somewhere to put our template.
				string templateName = $"Field Mapping {DateTime.UtcNow}";
				// The name contains DateTime.UtcNow rendered in the current culture's format. It
				// is used both inside the template and as the download file name.
				var template = fieldMappingTemplateManager.Create(
					templateName
					, request.RelativityWorkspaceId
					, request.IxvaroCaseId
					, request.MappedFields.ToIxvaroApi()
					, request.IxvaroRelativityConfiguration
				);

				var tempFilePath = FilePath.GetTempFileName();

				this.fieldMappingTemplateManager.WriteToFile(tempFilePath, template);
				// The response bytes are read back from disk after WriteToFile, so the download
				// matches exactly what the file writer produced.
				var fileBytes = tempFilePath.ReadAllBytes();

				var response = this.Request.CreateResponse(HttpStatusCode.OK);
				response.Content = new ByteArrayContent(fileBytes);
				// An attachment disposition asks the browser to save the body as a file rather
				// than display it. The .l2r extension is added here only.
				response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
				{
					FileName = $"{templateName}.l2r"
				};

				return this.ResponseMessage(response);
			}
			catch (Exception e)
			{
				Log.Error($"Failed to save field mapping template for Relativity workspace {request.RelativityWorkspaceId}, " +
				          $"error: {e.ToLogMessage()}");
				return this.InternalServerError();
			}
			finally
			{
				stopwatch.Stop();
				Log.Debug($"{nameof(IxvaroToRelativityJobController)}.{nameof(this.ExportTemplateToDownload)}() completed in {stopwatch.ElapsedMilliseconds}ms.");
			}
		}

		/// <summary>
		/// Writes the template to a path the client supplies, on the machine running this API.
		/// </summary>
		[HttpPost][Route("fieldmap/template/export")]
		public IHttpActionResult ExportTemplateToFile([FromBody] CreateFieldMappingTemplateRequest request)
		{
			Log.Info(request.ToString());

			var stopwatch = new Stopwatch();
			try
			{
				stopwatch.Start();

				var file = new FilePath(request.File);

				// The template takes its name from the target file, so a path ending in Case12.l2r
				// gives a template named Case12.
				var templateName = file.GetFileNameWithoutExtension();
				var template = this.fieldMappingTemplateManager.Create(
					templateName
					, request.RelativityWorkspaceId
					, request.IxvaroCaseId
					, request.MappedFields.ToIxvaroApi()
					, request.IxvaroRelativityConfiguration
				);
				this.fieldMappingTemplateManager.WriteToFile(file, template);

				// Success is only ever set to true. A failed write takes the catch path and
				// answers 500 instead.
				return this.Ok(new CreateFieldMappingTemplateRequestResponse
				{
					Success = true
				});
			}
			catch (Exception e)
			{
				Log.Error($"Failed to save field mapping template for Relativity workspace {request.RelativityWorkspaceId}, " +
				          $"error: {e.ToLogMessage()}");
				return this.InternalServerError();
			}
			finally
			{
				stopwatch.Stop();
				Log.Debug($"{nameof(IxvaroToRelativityJobController)}.{nameof(this.ExportTemplateToFile)}() completed in {stopwatch.ElapsedMilliseconds}ms.");
			}
		}

		/// <summary>
		/// Gives a client what it needs to edit a mapping: the live field lists of both systems
		/// plus the last-used template for this workspace and case, if one exists.
		/// </summary>
		[HttpGet][Route("exportconfiguration")]
		public IHttpActionResult GetFieldMapForWorkspace([FromUri] GetFieldMapForWorkspaceRequest request)
		{
			Log.Info($"GetFieldMapForWorkspaceRequest: IxvaroCaseId: {{{request.IxvaroCaseId}}}; RelativityWorkspaceId: {request.RelativityWorkspaceId}");

			var stopwatch = new Stopwatch();
			try
			{
				stopwatch.Start();
				// Null when no template has been saved for this pair. The initializer below turns
				// that into an empty FieldMap and a null configuration.
				var template = this.fieldMappingTemplateManager.GetLastUsedForWorkspace(request.RelativityWorkspaceId, request.IxvaroCaseId);

				// The field lists are always fetched live from IXVARO and Relativity, whether or
				// not a template exists.
				var response = new GetIxvaroConfigurationSettingsForWorkspaceResponse
				{
					IxvaroFields = this.ixvaroManager.GetFields(request.IxvaroCaseId).Select(IxvaroField.Create).ToList()
					, RelativityFields = this.relativity.GetFields(request.RelativityWorkspaceId).Select(RelativityField.Create).ToList()
					, FieldMap = template == null
						? new System.Collections.Generic.List<FieldIdMapping>()
						: template.FieldMappings.Select(f => new FieldIdMapping
						{
							Source = IxvaroField.Create(f.Source)
							, Target = RelativityField.Create(f.Target)
						}).ToList()
					, IxvaroRelativityConfiguration = template?.IxvaroToRelativityConfiguration
				};
				return this.Ok(response);
			}
			catch (Exception e)
			{
				Log.Error($"Failed to retrieve field mapping for Relativity workspace {request.RelativityWorkspaceId}, " +
				          $"error: {e.ToLogMessage()}");
				return this.InternalServerError();
			}
			finally
			{
				stopwatch.Stop();
				Log.Debug($"{nameof(IxvaroToRelativityJobController)}.{nameof(this.GetFieldMapForWorkspace)}() completed in {stopwatch.ElapsedMilliseconds}ms.");
			}
		}

		/// <summary>
		/// Unlike most actions here, this one has no stopwatch and answers 400 rather than 500 on
		/// failure.
		/// </summary>
		[HttpPost][Route("filecounts")]
		public IHttpActionResult GetFileCounts([FromBody] IxvaroToRelativityJobRequest request)
		{
			Log.Info($"{request}");
			try
			{
				var configuration = request.ToApi();

				var counts = this.ixvaroManager.GetFileCounts(configuration.IxvaroExportDefinition, null);

				// Only the three counts are copied into the response.
				var response = new FileCountsResponse
				{
					ImageFileCount = counts.ImageFileCount
					, NativeFileCount = counts.NativeFileCount
					, TextFileCount = counts.TextFileCount
				};
				return this.Ok(response);
			}
			catch (Exception e)
			{
				Log.Error($"Failed to retrieve file counts for IXVARO to Relativity job, error: {e.ToLogMessage()}");
				return this.BadRequest();
			}
		}

		/// <summary>
		/// If nothing was saved for the triple, the null-conditional call yields a 200 response
		/// with a null Configuration rather than an error.
		/// </summary>
		[HttpGet][Route("settings")]
		public IHttpActionResult GetRelativityConfiguration([FromUri] GetIxvaroToRelativityConfigurationRequest request)
		{
			Log.Info($"{request}");
			try
			{
				var configuration = this.settingsManager.GetRelativityJobConfiguration(request.RelativityWorkspaceId, request.IxvaroCaseId, request.IxvaroExportId);

				var response = new GetRelativityConfigurationResponse
				{
					Configuration = configuration?.ToApi()
				};
				return this.Ok(response);
			}
			catch (Exception e)
			{
				Log.Error($"Failed to retrieve Relativity Job Configuration for " +
				          $"request Relativity " +
				          $"Workspace: {request.RelativityWorkspaceId}, " +
				          $"Ixvaro case: {request.IxvaroCaseId}, " +
				          $"Ixvaro export {request.IxvaroExportId}, " +
				          $"error: {e.ToLogMessage()}"
				);
				return this.InternalServerError();
			}
		}

		/// <summary>
		/// Reads a template from a file path on the server, then answers in the same shape as
		/// GetFieldMapForWorkspace.
		/// </summary>
		[HttpGet][Route("fieldmap/template/import")]
		public IHttpActionResult ImportTemplateFromFile([FromUri] ImportTemplateFromFileRequest request)
		{
			Log.Info(request.ToString());

			Stopwatch stopwatch = new Stopwatch();
			try
			{
				stopwatch.Start();

				// The workspace and case ids are passed along with the path, so the read is tied
				// to that pair.
				var template = this.fieldMappingTemplateManager.ReadFromFile(request.RelativityWorkspaceId, request.IxvaroCaseId, request.File);

				// An imported mapping can lack a target. Such entries keep a null Target instead
				// of being passed to RelativityField.Create, so the source field stays listed as
				// unmapped.
				var response = new GetIxvaroConfigurationSettingsForWorkspaceResponse
				{
					IxvaroFields = this.ixvaroManager.GetFields(request.IxvaroCaseId).Select(IxvaroField.Create).ToList()
					, FieldMap = template == null
						? new System.Collections.Generic.List<FieldIdMapping>()
						: template.FieldMappings.Select(f => new FieldIdMapping
						{
							Source = IxvaroField.Create(f.Source)
							, Target = f.Target == null ? null : RelativityField.Create(f.Target)
						}).ToList()
					, RelativityFields = this.relativity.GetFields(request.RelativityWorkspaceId).Select(RelativityField.Create).ToList()
					, IxvaroRelativityConfiguration = template?.IxvaroToRelativityConfiguration
				};
				return this.Ok(response);
			}
			catch (Exception e)
			{
				Log.Error($"Failed to retrieve field mapping template {request.File}, " +
				          $"error: {e.ToLogMessage()}");
				return this.InternalServerError();
			}
			finally
			{
				stopwatch.Stop();
				Log.Debug($"{nameof(IxvaroToRelativityJobController)}.{nameof(this.ImportTemplateFromFile)}() completed in {stopwatch.ElapsedMilliseconds}ms.");
			}
		}

		/// <summary>
		/// Shares its route with ImportTemplateFromFile and is told apart only by the POST verb. It
		/// takes the template's content in the body instead of a path.
		/// </summary>
		[HttpPost][Route("fieldmap/template/import")]
		public IHttpActionResult ImportTemplateFromText([FromBody] ImportTemplateFromTextRequest request)
		{
			Log.Info(request.ToString());

			var stopwatch = new Stopwatch();
			try
			{
				stopwatch.Start();

				// Parses the supplied text with the same workspace and case context as the file
				// import. The response is built identically, including the null-target handling.
				var template = this.fieldMappingTemplateManager.ReadFromText(request.RelativityWorkspaceId, request.IxvaroCaseId, request.Text);

				var response = new GetIxvaroConfigurationSettingsForWorkspaceResponse
				{
					IxvaroFields = this.ixvaroManager.GetFields(request.IxvaroCaseId).Select(IxvaroField.Create).ToList()
					, FieldMap = template == null
						? new System.Collections.Generic.List<FieldIdMapping>()
						: template.FieldMappings.Select(f => new FieldIdMapping
						{
							Source = IxvaroField.Create(f.Source)
							, Target = f.Target == null ? null : RelativityField.Create(f.Target)
						}).ToList()
					, RelativityFields = this.relativity.GetFields(request.RelativityWorkspaceId).Select(RelativityField.Create).ToList()
					, IxvaroRelativityConfiguration = template?.IxvaroToRelativityConfiguration
				};
				return this.Ok(response);
			}
			catch (Exception e)
			{
				Log.Error($"Failed to retrieve field mapping template, " +
				          $"error: {e.ToLogMessage()}");
				return this.InternalServerError();
			}
			finally
			{
				stopwatch.Stop();
				Log.Debug($"{nameof(IxvaroToRelativityJobController)}.{nameof(this.ImportTemplateFromText)}() completed in {stopwatch.ElapsedMilliseconds}ms.");
			}
		}
	}
}
