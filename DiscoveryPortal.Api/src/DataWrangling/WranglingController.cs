/*
 * Exposes data wrangling operations over HTTP under api/wrangler, delegating each action to the
 * injected WranglerManager and wrapping its result in a response record. POST actions start jobs
 * (source retrieval, PST folder retrieval, ScanPST scan and repair, reports), save templates,
 * validate PSTs, or cancel and delete requests. GET actions read job results, PST state, ScanPST
 * installation state and template contents. The job-starting actions return the new request
 * identifier as a Guid, which is the same type the result actions take as requestId before casting
 * it to JobDefinitionId. Every action catches any exception, logs it and answers 500 with that
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

using VELMELIA.Logging;

using DiscoveryPortal.Domain.DataWrangling;
using DiscoveryPortal.Domain.Jobs;

using DiscoveryPortal.Api.DataWrangling.Requests;
using DiscoveryPortal.Api.DataWrangling.Responses;
using DiscoveryPortal.Api.Infrastructure;

namespace DiscoveryPortal.Api.DataWrangling
{
  [RoutePrefix("api/wrangler")]
  public class WranglingController : PortalController
  {
    /// <summary>
    /// The controller's only dependency and its only field, so the controller itself holds no state
    /// between requests.
    /// </summary>
    private readonly WranglerManager wranglerManager;

    public WranglingController(WranglerManager wranglerManager)
    {
      this.wranglerManager = wranglerManager;
    }

    /// <summary>
    /// requestId is a simple type, so Web API binds it from the query string even on this POST. On
    /// success the action answers 201 Created with location api/wrangler and the manager's result
    /// as the body.
    /// </summary>
    [HttpPost]
    [Route("cancelrequest")]
    public IHttpActionResult CancelRequest(Guid requestId)
    {
      try
      {
        var result = wranglerManager.CancelRequest((JobDefinitionId)requestId);
        return Created("api/wrangler", result);
      }
      catch (Exception error)
      {
        Log.Error("Failed to cancel request, error: {0}", error.ToLogMessage(20));
        return InternalServerError(error);
      }
    }

    /// <summary>
    /// Same shape as CancelRequest: the query Guid is cast to JobDefinitionId, and the result comes
    /// back as a 201 body rather than a 200.
    /// </summary>
    [HttpPost]
    [Route("deleterequest")]
    public IHttpActionResult DeleteRequest(Guid requestId)
    {
      try
      {
        var result = wranglerManager.DeleteRequest((JobDefinitionId)requestId);
        return Created("api/wrangler", result);
      }
      catch (Exception error)
      {
        Log.Error("Failed to delete request, error: {0}", error.ToLogMessage(20));
        return InternalServerError(error);
      }
    }

    [HttpGet]
    [Route("sourcefile/getfiledata")]
    public IHttpActionResult GetFileDataForRetrievalRequest(Guid requestId)
    {
      try
      {
        // The manager signals success through its return value and fills files and statusText
        // through out parameters, so all three are known before the response is built.
        var success = wranglerManager
          .GetRetrievalRequestResults((JobDefinitionId)requestId, out var files, out var statusText);

        // The response is built whether success is true or false, so a failed lookup still answers
        // 200. Callers must read Status and StatusText in the body to tell the two cases apart.
        return Ok(GetFileDataResponse.Create(files, success, statusText));
      }
      catch (Exception error)
      {
        Log.Error("Failed to retrieve filetype data for retrieved sources, error: {0}", error.ToLogMessage(20));
        return InternalServerError(error);
      }
    }

    [HttpGet]
    [Route("pst/getfolderdata")]
    public IHttpActionResult GetPstFoldersDataForRetrievalRequest(Guid requestId)
    {
      try
      {
        // This uses the same out-parameter pattern as the file data action, but for the folder
        // listing of retrieved PST files. A false result is also returned with 200.
        var success = wranglerManager
          .GetPstFoldersRequestResult((JobDefinitionId)requestId, out var pstFolders, out var statusText);

        return Ok(GetPstFoldersDataResponse.Create(pstFolders, success, statusText));
      }
      catch (Exception error)
      {
        Log.Error("Failed to retrieve folder data for retrieved PST files, error: {0}", error.ToLogMessage(20));
        return InternalServerError(error);
      }
    }

    [HttpGet]
    [Route("pst/pststatus")]
    public IHttpActionResult GetPstStatus(string pstFilePath)
    {
      try
      {
        // pstFilePath is bound from the query string. It is also written into the error log so a
        // failure can be traced to its file.
        var pstState = wranglerManager.GetPstState(pstFilePath);
        return Ok(PstStateResponse.Create(pstState));
      }
      catch (Exception error)
      {
        Log.Error("Failed to retrieve status of PST '{0}', error: {1}", pstFilePath, error.ToLogMessage(20));
        return InternalServerError(error);
      }
    }

    [HttpGet]
    [Route("pst/getscanandrepairresults")]
    public IHttpActionResult GetScanAndRepairPstsResults(Guid requestId)
    {
      try
      {
        // Also returns success as a flag, with result and statusText as out parameters. A false
        // flag is reported in the body with 200, not as an error status.
        var success = wranglerManager
          .GetScanAndRepairRequestResult((JobDefinitionId)requestId,
                                                  out var result,
                                                  out var statusText);
        
        return Ok(ScanAndRepairPstsResponse.Create(result, success, statusText));
      }
      catch (Exception error)
      {
        Log.Error("Failed to retrieve ScanPST results, error: {0}", error.ToLogMessage(20));
        return InternalServerError(error);
      }
    }
    
    [HttpGet]
    [Route("pst/scanpststatus")]
    public IHttpActionResult GetScanPstInstallationStatus()
    {
      try
      {
        // Takes no input, so the state returned depends only on the manager.
        var state = wranglerManager.GetScanPstInstallationState();
        return Ok(ScanPstInstallationStateResponse.Create(state));
      }
      catch (Exception error)
      {
        Log.Error("Failed to retrieve ScanPST installation status, error: {0}", error.ToLogMessage(20));
        return InternalServerError(error);
      }
    }

    [HttpPost]
    [Route("reports/sourceselectionfiletype")]
    public IHttpActionResult RequestCreateSourceSelectionFiletypeReport([FromBody] SourceSelectionReportRequest reportRequest)
    {
      try
      {
        // ToApi converts the body model before the manager is called. A failure in that conversion
        // falls into the same catch and becomes a 500.
        var result = wranglerManager.CreateSourceSelectionFiletypeReport(reportRequest.ToApi());
        return Ok(ReportRequestResponse.Create(result));
      }
      catch (Exception error)
      {
        Log.Error("Failed to request report, error: {0}", error.ToLogMessage(20));
        return InternalServerError(error);
      }
    }

    [HttpPost]
    [Route("reports/sourceselectionmetadata")]
    public IHttpActionResult RequestCreateSourceSelectionMetadataReport([FromBody] SourceSelectionReportRequest reportRequest)
    {
      try
      {
        // Same as the filetype report action apart from the manager method called. Both log the
        // same failure message, so only the route tells them apart.
        var result = wranglerManager.CreateSourceSelectionMetadataReport(reportRequest.ToApi());
        return Ok(ReportRequestResponse.Create(result));
      }
      catch (Exception error)
      {
        Log.Error("Failed to request report, error: {0}", error.ToLogMessage(20));
        return InternalServerError(error);
      }
    }

    [HttpGet]
    [Route("datafile/retrievefiltertemplate")]
    public IHttpActionResult RequestRetrieveFilterTemplateFileContents(string filePath)
    {
      try
      {
        // filePath comes from the query string, and the manager's result is wrapped unchanged.
        var result = wranglerManager.RetrieveFilterTemplateFileContents(filePath);
        return Ok(RetrieveFilterTemplateResponse.Create(result));
      }
      catch (Exception error)
      {
        Log.Error("Failed to retrieve contents of Data Wrangler Filter Template file, error: {0}", error.ToLogMessage(20));
        return InternalServerError(error);
      }
    }

    [HttpPost]
    [Route("pst/retrievefolders")]
    public IHttpActionResult RequestRetrievePstFolders([FromBody] RetrievePstFoldersRequest retrieveRequest)
    {
      try
      {
        // The manager's request identifier is cast to Guid, so the 201 body is a plain identifier
        // in the form the requestId parameters accept.
        var result = wranglerManager.RequestRetrievePstFolders(retrieveRequest.ToApi());
        return Created("api/wrangler", (Guid)result);
      }
      catch (Exception error)
      {
        Log.Error("Failed to request PST folders retrieval, error: {0}", error.ToLogMessage(20));
        return InternalServerError(error);
      }
    }
    
    [HttpPost]
    [Route("sourcefile/retrieve")]
    public IHttpActionResult RequestRetrieveSources([FromBody]RetrieveSourcesRequest retrieveRequest)
    {
      try
      {
        // Like the PST folder request, this answers 201 with the new request identifier cast to
        // Guid instead of returning the retrieved data.
        var result = wranglerManager.RequestRetrieveSources(retrieveRequest.ToApi());
        return Created("api/wrangler", (Guid)result);
      }
      catch (Exception error)
      {
        Log.Error("Failed to request sources retrieval, error: {0}", error.ToLogMessage(20));
        return InternalServerError(error);
      }
    }

    /// <summary>
    /// Both GET and POST map to this action on the same route, and the template is read from the
    /// request body for either verb.
    /// </summary>
    [HttpGet]
    [HttpPost]
    [Route("datafile/savefiltertemplate")]
    public IHttpActionResult RequestSaveFilterTemplateFile([FromBody] SaveFilterTemplateFileRequest templateFileRequest)
    {
      try
      {
        var result = wranglerManager.SaveFilterTemplateFile(templateFileRequest.ToApi());
        return Ok(SaveDataFileResponse.Create(result));
      }
      catch (Exception error)
      {
        Log.Error("Failed to request save of Data Wrangler Filter Template file, error: {0}", error.ToLogMessage(20));
        return InternalServerError(error);
      }
    }
    
    [HttpPost]
    [Route("pst/scanandrepair")]
    public IHttpActionResult RequestScanAndRepairPsts([FromBody] ScanAndRepairPstsRequest scanAndRepairRequest)
    {
      try
      {
        // Returns 201 with the request identifier as a Guid, which has the type
        // GetScanAndRepairPstsResults takes as requestId.
        var result = wranglerManager.RequestScanAndRepairPsts(scanAndRepairRequest.ToApi());
        return Created("api/wrangler", (Guid)result);
      }
      catch (Exception error)
      {
        Log.Error("Failed to request ScanPST run, error: {0}", error.ToLogMessage(20));
        return InternalServerError(error);
      }
    }

    [HttpPost]
    [Route("pst/validatepsts")]
    public IHttpActionResult RequestValidatePsts([FromBody] IList<string> pstFilePaths)
    {
      try
      {
        // The list of PST paths comes from the JSON body. Unlike the job actions, this answers 200
        // with the manager's validation result directly rather than with a request identifier.
        var result = wranglerManager.ValidateRequestedPsts(pstFilePaths);
        return Ok(ValidatePstsResponse.Create(result));
      }
      catch (Exception error)
      {
        Log.Error("Failed to validate PSTs, error: {0}", error.ToLogMessage(20));
        return InternalServerError(error);
      }
    }
  }
}
