/*
 * Builds an API view of a domain Relativity folder; every property setter is private, so values
 * are set through Create.
 */
using DiscoveryPortal.Domain.Relativity;

namespace DiscoveryPortal.Api.Relativity;

internal sealed class RelativityFolder
{
    public int Documents { get; private set; }

    public bool HasChildren { get; private set; }

    public int Id { get; private set; }

    public string Name { get; private set; } = null!;

    /// <summary>
    /// Id goes through an explicit int cast, while Name, Documents and HasChildren are copied as
    /// they are.
    /// </summary>
    public static RelativityFolder Create(Domain.Relativity.RelativityFolder relativityFolder) =>
        new RelativityFolder
        {
            Id = (int)relativityFolder.Id,
            Name = relativityFolder.Name,
            Documents = relativityFolder.Documents,
            HasChildren = relativityFolder.HasChildren
        };
}
