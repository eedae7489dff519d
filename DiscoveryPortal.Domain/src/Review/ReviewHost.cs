/*
 * Review host with a name and an SMB upload path.
 */
namespace DiscoveryPortal.Domain.Review;

public sealed record ReviewHost
{
    public string Name { get; set; }
    public string SmbUploadPath { get; set; }
}
