/*
 * Wraps an integer project id and converts implicitly both ways, so ints and ProjectIds can be
 * used interchangeably.
 */
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Domain.Review;

public sealed record ProjectId : ValueRecord<int>
{
    /// <summary>
    /// Both NewProject and None wrap -1.
    /// </summary>
    public static ProjectId NewProject { get; } = new(-1);

    public static ProjectId None { get; } = new(-1);

    public ProjectId(int id) : base(id) { }

    public static implicit operator ProjectId(int id) => new(id);
    public static implicit operator int(ProjectId id) => id.value;
}
