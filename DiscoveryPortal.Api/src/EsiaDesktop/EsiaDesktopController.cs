/*
 * Exposes the same read and store of EsiaCredentials as the api/esia controller, under
 * api/esiadesktop instead. Both routes pass the same credential type to ICredentialRepository, so
 * a save through either one is what a GET through either one reads back.
 */
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Esia;
using System.Web.Http;

namespace DiscoveryPortal.Api.EsiaDesktop;

[RoutePrefix("api/esiadesktop")]
public sealed class EsiaDesktopController : PortalController
{
    private readonly ICredentialRepository credentialRepository;

    public EsiaDesktopController(ICredentialRepository credentialRepository)
    {
        this.credentialRepository = credentialRepository;
    }

    [HttpGet]
    [Route("configuration")]
    public IHttpActionResult GetConfiguration()
    {
        // When nothing is stored, IsFound is false and every other field is null, and the call
        // still returns 200 rather than a not-found status.
        EsiaCredentials credentials = credentialRepository.Get<EsiaCredentials>();
        return Ok(new GetConfigurationResposne
        {
            IsFound = credentials is not null,
            Sid = credentials?.Sid,
            Token = credentials?.Token,
            Username = credentials?.Username,
            Domain = credentials?.Domain
        });
    }

    [HttpPost]
    [Route("configuration")]
    public IHttpActionResult SaveConfiguration(SaveConfigurationRequest request)
    {
        // Builds a new credentials object from the request, so each field comes from this request
        // alone, and anything the body leaves out is stored as null.
        EsiaCredentials credentials = new()
        {
            Sid = request.Sid,
            Token = request.Token,
            Username = request.Username,
            Domain = request.Domain
        };

        credentialRepository.Store(credentials);
        return Ok();
    }
}

/// <summary>
/// Response for GET in this namespace; IsFound is the only field that shows whether a record exists
/// at all.
/// </summary>
public sealed class GetConfigurationResposne
{
    public string Domain { get; init; }
    public bool IsFound { get; init; }
    public string Sid { get; init; }
    public string Token { get; init; }
    public string Username { get; init; }
}

public sealed class SaveConfigurationRequest
{
    public string Domain { get; init; }
    public string Sid { get; init; }
    public string Token { get; init; }
    public string Username { get; init; }
}
