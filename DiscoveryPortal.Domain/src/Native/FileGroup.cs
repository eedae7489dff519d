/*
 * A named group of native files, stored together with a single directory path.
 */
using System.Collections.Generic;

namespace DiscoveryPortal.Domain.Native;

public sealed record FileGroup(
	FileGroupName Name,
	NativeDirectory Path,
	IReadOnlyCollection<NativeFile> Files
) : NativeGroup(Name);
