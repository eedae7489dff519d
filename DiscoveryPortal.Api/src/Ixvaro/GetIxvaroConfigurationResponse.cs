namespace DiscoveryPortal.Api.Ixvaro;

/// <summary>
/// Pairs the stored configuration with the result of testing it, so one call shows both.
/// </summary>
internal class GetIxvaroConfigurationResponse
{
    /// <summary>
    /// Gets the current IXVARO configuration stored for the web server.
    /// </summary>
    public IxvaroConfiguration Configuration { get; init; }

    /// <summary>
    /// Gets the status of the test for the <see cref="Configuration"/> provided.
    /// </summary>
    public IxvaroTestConnectionResponse TestResult { get; init; }
}
