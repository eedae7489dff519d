/*
 * Holds the id and display name of one Slack user.
 */
namespace DiscoveryPortal.Jobs.EsiaDesktop.Configuration;

public record SlackUser
{
    public string Id { get; init; }

    public string Name { get; init; }
}
