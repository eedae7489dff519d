/*
 * Queues jobs that move data from an IXVARO case export into a RelativityOne workspace, and
 * manages the field-mapping templates those jobs use. Every action sends its request into the
 * template manager, the settings manager, the IXVARO manager or the RelativityOne manager, and the
 * job queuer is called only when a job starts. Starting a job records the mapping as the last-used
 * template and saves the job settings before it queues. The template endpoints build templates
 * from posted mappings and either stream them as a download or write them to a named file. The
 * read and import endpoints pair a template with the live field lists of both systems.
 */
using System;
using System.IO;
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
using DiscoveryPortal.Jobs.IxvaroToRelativityOne;
using DiscoveryPortal.Jobs.Relativity;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Api;
using DiscoveryPortal.Templates.IxvaroToRelativity;

using VELMELIA.Logging;

using RelativityField = DiscoveryPortal.Api.Relativity.RelativityField;

namespace DiscoveryPortal.Api.Jobs.IxvaroToRelativity
{
    /// <summary>
    /// Every route below is relative to this prefix. "fieldmap/template/import" is bound twice and
    /// is told apart only by the HTTP verb: GET reads a file path and POST reads posted text.
    /// </summary>
    [RoutePrefix("api/jobs/ixvaro/relativityOne")]
    public sealed class IxvaroToRelativityOneJobController : PortalController
    {
        /// <summary>
        /// Used by every template endpoint, and by job start to store the mapping as the last-used
        /// template for a workspace and case pair.
        /// </summary>
        readonly IxvaroToRelativityOneConfigurationSettingsTemplateManager fieldMappingTemplateManager;
        readonly IJobQueuer jobQueuer;
        readonly IxvaroManager ixvaroManager;
        readonly RelativityOneManager relativity;
        /// <summary>
        /// Written when a job starts and read back by the settings endpoint, keyed by workspace,
        /// case and export identifiers.
        /// </summary>
        readonly IxvaroToRelativitySettingsManager settingsManager;

        /// <summary>
        /// Dependencies are stored without null checks, so a missing one fails only when an action
        /// touches it, inside that action's try block.
        /// </summary>
        public IxvaroToRelativityOneJobController(
            IxvaroToRelativitySettingsManager settingsManager,
            IxvaroToRelativityOneConfigurationSettingsTemplateManager fieldMappingTemplateManager,
            IxvaroManager ixvaroManager,
            RelativityOneManager relativity,
            IJobQueuer jobQueuer)
        {
            this.settingsManager = settingsManager;
            this.fieldMappingTemplateManager = fieldMappingTemplateManager;
            this.ixvaroManager = ixvaroManager;
            this.relativity = relativity;
            this.jobQueuer = jobQueuer;
        }

        /// <summary>
        /// On success it returns 201 Created with no body, so the client gets no job identifier
        /// back.
        /// </summary>
        [HttpPost]
        [Route("")]
        public IHttpActionResult BeginIxvaroToRelativityOneJob([FromBody] IxvaroToRelativityOneJobRequest request)
        {
            // The stopwatch starts before the try so the finally block reports the elapsed time
            // for both the success path and the failure path.
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                // Any exception thrown while converting the request ends in the catch block as a
                // 400, along with every later failure in this method.
                IxvaroToRelativityOneConfiguration configuration = request.ToApi(exportJob: true);

                // The mappings returned by the template manager replace those on the
                // configuration, so the queued job carries what was stored as the last-used
                // template rather than the raw request list.
                configuration.MappedFields = fieldMappingTemplateManager.SaveLastUsedTemplate(
                    workspaceId: configuration.RelativityWorkspaceId,
                    ixvaroCaseId: configuration.IxvaroCaseId,
                    fieldMappings: configuration.MappedFields,
                    ixvaroRelativityConfiguration: request.IxvaroRelativityConfiguration);

                Log.Info(configuration.ToString());

                // This is saved under the same three identifiers that GetRelativityConfiguration
                // looks up, so a later settings request for that workspace, case and export can
                // return it.
                settingsManager.SaveRelativityOneJobConfiguration(
                    configuration.RelativityWorkspaceId,
                    configuration.IxvaroCaseId,
                    configuration.IxvaroExportId,
                    request.IxvaroRelativityConfiguration);

                // Queuing is the last step, so if it throws, the last-used template and the saved
                // settings above are already persisted even though no job runs.
                jobQueuer.Queue(configuration);

                return StatusCode(HttpStatusCode.Created);
            }
            catch (Exception exception)
            {
                // Every exception is logged and reported as 400, so the caller cannot tell bad
                // input from a failure in a downstream system.
                Log.Error($"Failed to queue up IXVARO to Relativity One job, error: {exception.ToLogMessage()}");
                return BadRequest();
            }
            finally
            {
                Log.Debug(
                    $"{nameof(IxvaroToRelativityOneJobController)}.{nameof(BeginIxvaroToRelativityOneJob)}() completed in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Builds a template from the posted mappings and returns it as a file attachment. The
        /// template is written only to a temporary file and is not stored under the workspace.
        /// </summary>
        [HttpPost]
        [Route("fieldmap/template/download")]
        public IHttpActionResult ExportTemplateToDownload([FromBody] ExportTemplateToDownloadRequestRelOne request)
        {
            Log.Info(request.ToString());
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                // The timestamp uses DateTime's default formatting, which follows the current
                // culture. The same text becomes the download file name, so it may contain
                // characters such as slashes or colons.
                string templateName = $"Field Mapping {DateTime.UtcNow}";

                IxvaroToRelativityOneConfigurationSettingsTemplate template = fieldMappingTemplateManager.Create(
                    name: templateName,
                    workspaceId: request.RelativityWorkspaceId,
                    ixvaroCaseId: request.IxvaroCaseId,
                    fieldMappings: request.MappedFields.ToIxvaroApi(),
                    ixvaroToRelativityConfiguration: request.IxvaroRelativityConfiguration);

                // The manager writes to a temporary file and the file is read back, so the
                // downloaded bytes are exactly what WriteToFile produces for a saved template.
                FilePath tempFile = FilePath.GetTempFileName();

                fieldMappingTemplateManager.WriteToFile(tempFile, template);

                byte[] tempFileBytes = tempFile.ReadAllBytes();

                HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);

                response.Content = new ByteArrayContent(tempFileBytes);
                // The "attachment" disposition makes browsers save the content rather than display
                // it, and the .l2r extension is appended to the generated name.
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = $"{templateName}.l2r"
                };

                return ResponseMessage(response);
            }
            catch (Exception exception)
            {
                Log.Error(
                    $"Failed to save field mapping template for Relativity One workspace {request.RelativityWorkspaceId}, " +
                    $"error: {exception.ToLogMessage()}");
                // Failures return 500 without detail, and the workspace identifier is kept only in
                // the log.
                return InternalServerError();
            }
            finally
            {
                Log.Debug(
                    $"{nameof(IxvaroToRelativityOneJobController)}.{nameof(ExportTemplateToDownload)}() completed in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Writes the template to the server-side path given in the request, not to the caller's
        /// machine.
        /// </summary>
        [HttpPost]
        [Route("fieldmap/template/export")]
        public IHttpActionResult ExportTemplateToFile([FromBody] CreateFieldMappingTemplateRequestRelOne request)
        {
            Log.Info(request.ToString());
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                var templateFile = new FilePath(request.File);
                // The template name comes from the file name, so a File of
                // "C:\Templates\Custodian.l2r" gives the name "Custodian".
                string templateName = templateFile.GetFileNameWithoutExtension();

                IxvaroToRelativityOneConfigurationSettingsTemplate template = fieldMappingTemplateManager.Create(
                    name: templateName,
                    workspaceId: request.RelativityWorkspaceId,
                    ixvaroCaseId: request.IxvaroCaseId,
                    fieldMappings: request.MappedFields.ToIxvaroApi(),
                    ixvaroToRelativityConfiguration: request.IxvaroRelativityConfiguration);

                fieldMappingTemplateManager.WriteToFile(templateFile, template);

                // Success is reported only as true; a failure returns 500 instead of a false flag.
                return Ok(new CreateFieldMappingTemplateRequestResponse
                {
                    Success = true
                });
            }
            catch (Exception exception)
            {
                Log.Error(
                    $"Failed to save field mapping template for Relativity One workspace {request.RelativityWorkspaceId}, " +
                    $"error: {exception.ToLogMessage()}");
                return InternalServerError();
            }
            finally
            {
                Log.Debug(
                    $"{nameof(IxvaroToRelativityOneJobController)}.{nameof(ExportTemplateToFile)}() completed in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Returns the live fields of the IXVARO case and of the RelativityOne workspace, together
        /// with the mapping last used for that pair.
        /// </summary>
        [HttpGet]
        [Route("exportconfiguration")]
        public IHttpActionResult GetFieldMapForWorkspace([FromUri] GetFieldMapForWorkspaceRequest request)
        {
            Log.Info($"GetFieldMapForWorkspaceRequest: IxvaroCaseId: {{{request.IxvaroCaseId}}}; RelativityWorkspaceId: {request.RelativityWorkspaceId}");
            var timer = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                // This is null when no template has been recorded for the pair. The response then
                // carries an empty field map and a null configuration, and it still succeeds.
                IxvaroToRelativityOneConfigurationSettingsTemplate lastUsedTemplate =
                    fieldMappingTemplateManager.GetLastUsedForWorkspace(request.RelativityWorkspaceId, request.IxvaroCaseId);

                var response = new GetIxvaroConfigurationSettingsForWorkspaceResponseRelOne
                {
                    IxvaroFields = ixvaroManager.GetFields(request.IxvaroCaseId).Select(DiscoveryPortal.Api.Ixvaro.IxvaroField.Create).ToList(),
                    RelativityFields = relativity.GetFields(request.RelativityWorkspaceId).Select(RelativityField.Create).ToList(),
                    FieldMap = lastUsedTemplate == null
                        ? new System.Collections.Generic.List<FieldIdMapping<DiscoveryPortal.Api.Ixvaro.IxvaroField,
                            RelativityField>>()
                        : lastUsedTemplate.FieldMappings.Select(f => new FieldIdMapping<DiscoveryPortal.Api.Ixvaro.IxvaroField, RelativityField>
                        {
                            Source = DiscoveryPortal.Api.Ixvaro.IxvaroField.Create(f.Source),
                            Target = RelativityField.Create(f.Target)
                        }).ToList(),
                    IxvaroRelativityConfiguration = lastUsedTemplate?.IxvaroToRelativityConfiguration
                };

                return Ok(response);
            }
            catch (Exception exception)
            {
                Log.Error(
                    $"Failed to retrieve field mapping for Relativity One workspace {request.RelativityWorkspaceId}, " +
                    $"error: {exception.ToLogMessage()}");
                return InternalServerError();
            }
            finally
            {
                Log.Debug(
                    $"{nameof(IxvaroToRelativityOneJobController)}.{nameof(GetFieldMapForWorkspace)}() completed in {timer.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Takes the non-One job request type and converts it with the shared IXVARO to Relativity
        /// configuration. Unlike the other actions, it records no timing.
        /// </summary>
        [HttpPost]
        [Route("filecounts")]
        public IHttpActionResult GetFileCounts([FromBody] IxvaroToRelativityJobRequest request)
        {
            Log.Info(request.ToString());

            try
            {
                IxvaroToRelativityConfiguration configuration = request.ToApi();

                // A null, empty or whitespace-only tag name counts across the whole export
                // definition. Otherwise the counts are limited to that tag; for example, a
                // SelectedTagName of "  " takes the untagged overload.
                FileCounts fileCounts = string.IsNullOrWhiteSpace(configuration.IxvaroExportDefinition.SelectedTagName)
                    ? ixvaroManager.GetFileCounts(configuration.IxvaroExportDefinition)
                    : ixvaroManager.GetFileCounts(configuration.IxvaroExportDefinition, configuration.IxvaroExportDefinition.SelectedTagName);

                var response = new FileCountsResponse
                {
                    ImageFileCount = fileCounts.ImageFileCount,
                    NativeFileCount = fileCounts.NativeFileCount,
                    TextFileCount = fileCounts.TextFileCount
                };

                return Ok(response);
            }
            catch (Exception exception)
            {
                Log.Error($"Failed to retrieve file counts for IXVARO to Relativity One job, error: {exception.ToLogMessage()}");
                // Errors return 400, as job start does, rather than the 500 used by the template
                // endpoints.
                return BadRequest();
            }
        }

        /// <summary>
        /// When no configuration is stored for the three identifiers, the method still returns 200
        /// with Configuration set to null.
        /// </summary>
        [HttpGet]
        [Route("settings")]
        public IHttpActionResult GetRelativityConfiguration([FromUri] GetIxvaroToRelativityConfigurationRequest request)
        {
            Log.Info(request.ToString());

            try
            {
                // The fully qualified name picks the Jobs.Relativity configuration type, because
                // several imported namespaces share Relativity names.
                DiscoveryPortal.Jobs.Relativity.RelativityJobConfiguration configuration =
                    settingsManager.GetRelativityJobConfiguration(
                        request.RelativityWorkspaceId,
                        request.IxvaroCaseId,
                        request.IxvaroExportId);
                return Ok(new GetRelativityConfigurationResponse
                {
                    Configuration = configuration?.ToApi()
                });
            }
            catch (Exception exception)
            {
                Log.Error($"Failed to retrieve Relativity One Job Configuration for request Relativity One " +
                          $"Workspace: {request.RelativityWorkspaceId}, " +
                          $"Ixvaro case: {request.IxvaroCaseId}, " +
                          $"Ixvaro export {request.IxvaroExportId}, " +
                          $"error: {exception.ToLogMessage()}");
                return InternalServerError();
            }
        }
        
        /// <summary>
        /// Reads a template from a file path on the server and combines it with the current field
        /// lists, giving the same response shape as GetFieldMapForWorkspace.
        /// </summary>
        [HttpGet]
        [Route("fieldmap/template/import")]
        public IHttpActionResult ImportTemplateFromFile([FromUri] ImportTemplateFromFileRequest request)
        {
            Log.Info(request.ToString());
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                // The workspace and case identifiers go in alongside the file, so the manager
                // reads the template in the context of that pair. A null result is handled below
                // as an empty map.
                IxvaroToRelativityOneConfigurationSettingsTemplate template = fieldMappingTemplateManager.ReadFromFile(
                    request.RelativityWorkspaceId,
                    request.IxvaroCaseId,
                    request.File);

                // Object initializers run in order, so the IXVARO fields are fetched before the
                // template mappings are converted and the RelativityOne fields are fetched last; a
                // failure at any step discards the whole response.
                var response = new GetIxvaroConfigurationSettingsForWorkspaceResponseRelOne
                {
                    IxvaroFields = ixvaroManager.GetFields(request.IxvaroCaseId).Select(DiscoveryPortal.Api.Ixvaro.IxvaroField.Create).ToList(),
                    FieldMap = template == null
                        ? new System.Collections.Generic.List<FieldIdMapping<DiscoveryPortal.Api.Ixvaro.IxvaroField,
                            RelativityField>>()
                        : template.FieldMappings.Select(f => new FieldIdMapping<DiscoveryPortal.Api.Ixvaro.IxvaroField, RelativityField>
                        {
                            Source = DiscoveryPortal.Api.Ixvaro.IxvaroField.Create(f.Source),
                            Target = f.Target == null ? null : RelativityField.Create(f.Target)
                        }).ToList(),
                    RelativityFields = relativity.GetFields(request.RelativityWorkspaceId).Select(RelativityField.Create).ToList(),
                    IxvaroRelativityConfiguration = template?.IxvaroToRelativityConfiguration
                };

                return Ok(response);
            }
            catch (Exception exception)
            {
                Log.Error(
                    $"Failed to retrieve field mapping template {request.File}, " +
                    $"error: {exception.ToLogMessage()}");
                // The log names the requested file path, so a failed import can be traced to the
                // template file involved.
                return InternalServerError();
            }
            finally
            {
                Log.Debug(
                    $"{nameof(IxvaroToRelativityOneJobController)}.{nameof(ImportTemplateFromFile)}() completed in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Same as the GET import, except that the template content comes from the request body
        /// text instead of a server path.
        /// </summary>
        [HttpPost]
        [Route("fieldmap/template/import")]
        public IHttpActionResult ImportTemplateFromText([FromBody] ImportTemplateFromTextRequest request)
        {
            Log.Info(request.ToString());
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                // The posted text is parsed in the context of the given workspace and case. A null
                // template yields an empty field map and a null configuration.
                IxvaroToRelativityOneConfigurationSettingsTemplate template = fieldMappingTemplateManager.ReadFromText(
                    request.RelativityWorkspaceId,
                    request.IxvaroCaseId,
                    request.Text);

                var response = new GetIxvaroConfigurationSettingsForWorkspaceResponseRelOne
                {
                    IxvaroFields = ixvaroManager.GetFields(request.IxvaroCaseId).Select(DiscoveryPortal.Api.Ixvaro.IxvaroField.Create).ToList(),
                    FieldMap = template == null
                        ? new System.Collections.Generic.List<FieldIdMapping<DiscoveryPortal.Api.Ixvaro.IxvaroField,
                            RelativityField>>()
                        : template.FieldMappings.Select(f => new FieldIdMapping<DiscoveryPortal.Api.Ixvaro.IxvaroField, RelativityField>
                        {
                            Source = DiscoveryPortal.Api.Ixvaro.IxvaroField.Create(f.Source),
                            Target = f.Target == null ? null : RelativityField.Create(f.Target)
                        }).ToList(),
                    RelativityFields = relativity.GetFields(request.RelativityWorkspaceId).Select(RelativityField.Create).ToList(),
                    IxvaroRelativityConfiguration = template?.IxvaroToRelativityConfiguration
                };

                return Ok(response);
            }
            catch (Exception exception)
            {
                // The log leaves out the posted text, so a failed parse shows only the exception
                // message.
                Log.Error($"Failed to retrieve field mapping template, error: {exception.ToLogMessage()}");
                return InternalServerError();
            }
            finally
            {
                Log.Debug(
                    $"{nameof(IxvaroToRelativityOneJobController)}.{nameof(ImportTemplateFromText)}() completed in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }
    }
}
