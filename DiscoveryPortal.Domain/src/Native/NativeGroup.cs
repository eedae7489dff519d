/*
 * Base record that holds the group name shared by the directory, file and PST group records.
 */
namespace DiscoveryPortal.Domain.Native;

public abstract record NativeGroup(FileGroupName Name)
{
	public FileGroupName Name { get; init; } = Name;
}
