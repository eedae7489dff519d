/*
 * Immutable description of one Relativity folder: its id, name, parent id, a Documents count and
 * whether it has child folders.
 */
namespace DiscoveryPortal.Domain.Relativity
{
    public sealed record RelativityFolder
    {
        public int Documents { get; init; }
        public bool HasChildren { get; init; }
        public RelativityFolderId Id { get; init; }
        public string Name { get; init; }
        public RelativityFolderId ParentId { get; init; }
    }
}
