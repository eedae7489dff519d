/*
 * A named group for one native file, its directory and a collection of folder id strings, all
 * exposed through get-only properties.
 */
using System.Collections.Generic;

namespace DiscoveryPortal.Domain.Native;

public sealed record PstGroup : NativeGroup
{
	private readonly NativeFile file;

	/// <summary>
	/// The caller's collection reference is stored as passed, so later changes to that collection
	/// show through FolderIds.
	/// </summary>
	private readonly IReadOnlyCollection<string> folderIds;

	private readonly NativeDirectory path;

	public NativeFile File => file;

	public IReadOnlyCollection<string> FolderIds => folderIds;

	public NativeDirectory Path => path;

	public PstGroup(FileGroupName name, NativeDirectory path, NativeFile file, IReadOnlyCollection<string> folderIds)
		: base(name)
	{
		Name = name;
		this.path = path;
		this.file = file;
		this.folderIds = folderIds;
	}
}
