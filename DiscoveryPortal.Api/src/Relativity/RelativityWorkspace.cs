using DiscoveryPortal.Domain.Relativity;

namespace DiscoveryPortal.Api.Relativity;

/// <summary>
/// A Relativity workspace.
/// </summary>
public sealed class RelativityWorkspace
{
    /// <summary>
    /// The workspace identifier.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The name of the workspace.
    /// </summary>
    public string Name { get; set; } = null!;

    /// <summary>
    /// The workspace Id is narrowed with an explicit int cast, so domain identifiers must fit in
    /// the int range.
    /// </summary>
    public static RelativityWorkspace Create(Domain.Relativity.RelativityWorkspace workspace) =>
        new RelativityWorkspace
        {
            Id = (int)workspace.Id,
            Name = workspace.Name
        };
}
