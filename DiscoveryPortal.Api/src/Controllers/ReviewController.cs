/*
 * Web API controller under api/review that exposes review login state, project field definitions,
 * upload hosts and saved field files. Almost every action hands off to ReviewManager, and the host
 * actions also read IConfiguration for the upload URL and destination keys. SaveConfiguredHosts
 * persists the host list and then passes the selected host's URL, upload path and upload type to
 * the manager. GetActiveHost reads the URL and destination keys back from configuration and fills
 * blanks with defaults. The controller keeps no state of its own beyond its two injected
 * dependencies.
 */
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Api.Review;
using DiscoveryPortal.DalveVan;
using DiscoveryPortal.Domain.Review;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace DiscoveryPortal.Api.Controllers
{
    [RoutePrefix("api/review")]
    public class ReviewController : PortalController
    {
        private readonly ReviewManager reviewManager;
        private readonly IConfiguration configuration;

        public ReviewController(ReviewManager reviewManager, IConfiguration configuration)
        {
            this.reviewManager = reviewManager;
            this.configuration = configuration;
        }

        [Route("configuration")]
        [HttpGet]
        public IHttpActionResult GetConfiguration()
        {
            var credentials = reviewManager.GetCredentials();

            // Null credentials give a null Username and false; IsLoggedIn is true only when a
            // non-blank access token is stored.
            return Ok(new GetConfigurationResponse()
            {
                Username = credentials?.Username,
                IsLoggedIn = !string.IsNullOrWhiteSpace(credentials?.AccessToken)
            });
        }

        [Route("fields")]
        [HttpGet]
        public IHttpActionResult GetFields(int projectId = 0)
        {
            var projectFields = reviewManager.GetProjectFields(projectId);
            var dtoArray =
                projectFields
                    .Select(x => 
                        new ReviewFieldDefinition()
                        {
                            Name = x.Name,
                            DisplayName = x.DisplayName,
                            Type = ((x.FormatType <= ReviewFieldFormatType.ReviewSet) ? x.FormatType.ToString() : FieldFormats.String.ToString())
                        })
                    .ToList();

            return Ok(dtoArray);
        }
        [Route("host")]
        [HttpGet]
        public IHttpActionResult GetHost()
        {
            // Returns the manager's authentication URL unchanged.
            var credentials = reviewManager.AuthenticationUrl;
            return Ok(credentials);
        }

        [Route("gethostconfiguration")]
        [HttpGet]
        public IHttpActionResult GetConfiguredHosts()
        {
            List<ReviewHost> hostsListFromSettings = reviewManager.GetSavedHostsList();
            // An empty saved list gets a default host (LANROZOBaseUrl with an empty SMB path), so
            // the response always holds at least one host.
            if (hostsListFromSettings.Count <= 0)
            {
                hostsListFromSettings.Add(new ReviewHost() { Name = ReviewSettings.LANROZOBaseUrl, SmbUploadPath = "" });
            }
            var lanrozoUrlFromConfig = configuration.GetValue(ApplicationConfigurationManager.DalveVanUploadURL, String.Empty);
            // The configured upload URL is appended only when it is non-blank and not already a
            // host name; the match is exact and case-sensitive, so a saved "a" and a configured
            // "A" are both listed.
            if (!String.IsNullOrWhiteSpace(lanrozoUrlFromConfig) && !hostsListFromSettings.Select(host => host.Name).Contains(lanrozoUrlFromConfig))
            {
                hostsListFromSettings.Add(new ReviewHost() { Name = lanrozoUrlFromConfig, SmbUploadPath = ""});
            }
            
            return Ok(hostsListFromSettings);
        }

        [Route("savehostconfiguration")]
        [HttpPost]
        public IHttpActionResult SaveConfiguredHosts(ReviewHostsSaveRequest reviewHostsSaveRequest)
        {
            // The host list is saved before the active settings are set, and the result of that
            // save is what the caller receives.
            var saveResult = reviewManager.SavedHostsList(reviewHostsSaveRequest.HostsList);
            // An empty selected host name falls back to LANROZOBaseUrl.
            reviewManager.SetActiveHost(ApplicationConfigurationManager.DalveVanUploadURL, string.IsNullOrEmpty(reviewHostsSaveRequest.SelectedHost.Name) ? ReviewSettings.LANROZOBaseUrl : reviewHostsSaveRequest.SelectedHost.Name);
            // An empty SMB path sets both the destination and the upload type to null; a non-empty
            // one sets the path and the type "SMB". Because IsNullOrEmpty is used here, a
            // whitespace-only path is kept.
            reviewManager.SetActiveUploadPath("DalveVanUploadDestination", string.IsNullOrEmpty(reviewHostsSaveRequest.SelectedHost.SmbUploadPath) ? null : reviewHostsSaveRequest.SelectedHost.SmbUploadPath);
            reviewManager.SetActiveUploadType("DalveVanUploadType", string.IsNullOrEmpty(reviewHostsSaveRequest.SelectedHost.SmbUploadPath) ? null : "Smb".ToUpper());
            return Ok(saveResult);
        }

        [Route("getactivehost")]
        [HttpGet]
        public IHttpActionResult GetActiveHost()
        {
            // Reads the same two keys that SaveConfiguredHosts passes to the manager.
            var hostUrlFromConfig = configuration.GetValue(ApplicationConfigurationManager.DalveVanUploadURL, String.Empty);
            var hostUploadDestinationFromConfig = configuration.GetValue("DalveVanUploadDestination", String.Empty);
            var defaultahostObject = new ReviewHost()
            {
                Name = string.IsNullOrWhiteSpace(hostUrlFromConfig) ? ReviewSettings.LANROZOBaseUrl : hostUrlFromConfig,
                SmbUploadPath = string.IsNullOrWhiteSpace(hostUploadDestinationFromConfig) ? "" : hostUploadDestinationFromConfig
            };

            return Ok(defaultahostObject);
        }

        [Route("ispathvalid")]
        [HttpGet]
        public IHttpActionResult IsPathValid(string path)
        {
            return Ok(reviewManager.CanWriteToFolder(path));
        }

        [Route("quarovik-workflow-enabled")]
        [HttpGet]
        public IHttpActionResult IsQuaroVikWorkflowEnabled()
        {
            return Ok(reviewManager.AddQuaroVikToLANROZOWorkflow);
        }


        [Route("savedfields")]
        [HttpGet]
        public IHttpActionResult GetSavedFieldsList(string reviewFieldsFilePath)
        {
            var response = reviewManager.GetSavedFieldsList(reviewFieldsFilePath);
            return Ok(response);
        }

        [Route("configuration")]
        [HttpPost]
        public IHttpActionResult SaveConfiguration(ReviewSaveCredentialRequest request)
        {
            // The request's Login becomes the stored Username; the token is stored as received.
            var credentials = new ReviewCredentials()
            {
                AccessToken = request.AccessToken,
                Username = request.Login
            };

            reviewManager.StoreCredentials(credentials);
            return Ok();
        }

        [Route("fields")]
        [HttpPost]
        public IHttpActionResult SaveFields([FromBody] SaveReviewFieldsRequest request)
        {
            // The manager returns the written file path and puts its size in the out parameter;
            // SaveReviewFieldsResponse computes Success from these two values.
            var filePath = reviewManager.SaveReviewFields(request.ReviewFieldsList, request.ReviewFieldsFilePath, out var fileSize);

            return Ok(new SaveReviewFieldsResponse() { ReviewFieldsFilePath = filePath, FileSize = fileSize });
        }
    }

    public sealed record ReviewLoginRequest
    {
        public string Password { get; set; }

        public string Login { get; set; }
    }

    public sealed record ReviewSaveCredentialRequest
    {
        public string AccessToken { get; set; }

        public string Login { get; set; }
    }

    public sealed record ReviewHostsSaveRequest
    {
        public List<ReviewHost> HostsList { get; set; }
        
        /// <summary>
        /// Only this host sets the active URL, upload path and upload type; HostsList is the
        /// persisted set.
        /// </summary>
        public ReviewHost SelectedHost { get; set; }
    }

    class ReviewLoginResponse
    {
        public bool IsValidLogin { get; set; }
        public string Message { get; set; }
    }

    class GetProjectsResponse
    {
        public IReadOnlyCollection<ReviewProject> Projects { get; set; }
    }
}
