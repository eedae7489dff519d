/*
 * A named group that holds a collection of native directories, with the name kept by the
 * NativeGroup base record.
 */
using System.Collections.Generic;

namespace DiscoveryPortal.Domain.Native;

public sealed record DirectoryGroup(FileGroupName Name, IReadOnlyCollection<NativeDirectory> Directories) : NativeGroup(Name);
