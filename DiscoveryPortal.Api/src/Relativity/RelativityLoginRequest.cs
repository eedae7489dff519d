using DiscoveryPortal.Domain.Relativity;

namespace DiscoveryPortal.Api.Relativity;

/// <summary>
/// The request for a Relativity login.
/// </summary>
public class RelativityLoginRequest
{
    /// <summary>
    /// The user name to use to login to the Relativity server.
    /// </summary>
    public string Login { get; set; } = null!;

    /// <summary>
    /// The password to use to login to the Relativity server.
    /// </summary>
    public string Password { get; set; } = null!;

    /// <summary>
    /// The URL of the Relativity server.
    /// </summary>
    public string Url { get; set; } = null!;

    /// <summary>
    /// Copies the three bound fields onto the domain credentials type. null! only silences
    /// warnings, so model binding must set each value.
    /// </summary>
    internal RelativityLoginCredentials ToInterface() =>
        new RelativityLoginCredentials
        {
            Login = Login,
            Password = Password,
            Url = Url
        };
}
