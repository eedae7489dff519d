/*
 * Maps a core Ixvaro tag into an API record, copying count, name and size and converting its Id to
 * a string.
 */
using DiscoveryPortal.Ixvaro;

namespace DiscoveryPortal.Api.Ixvaro;

public sealed record IxvaroTag
{
    public int FamilyCount { get; init; }

    public string Id { get; init; }

    public string Name { get; init; }

    public long Size { get; init; }

    public static IxvaroTag Create(global::DiscoveryPortal.Ixvaro.IxvaroTag tag)
    {
        return new IxvaroTag { FamilyCount = tag.FamilyCount, Id = (string)tag.Id, Name = tag.Name, Size = tag.Size };
    }
}
