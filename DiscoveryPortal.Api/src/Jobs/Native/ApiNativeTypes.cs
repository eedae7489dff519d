/*
 * Posted shapes for native job input: ApiPstGroup holds one file with its folder ids, and
 * ApiFileGroup holds a set of files, both with a name and a path.
 */
using System.Collections.Generic;

namespace DiscoveryPortal.Api.Jobs.Native
{
    public sealed record ApiPstGroup
    {
        public string File { get; init; }

        public IReadOnlyCollection<string> FolderIds { get; init; }

        public string Name { get; init; }

        public string Path { get; init; }
    }

    public sealed class ApiFileGroup
    {
        public IReadOnlyCollection<string> Files { get; init; }

        public string Name { get; init; }

        public string Path { get; init; }
    }
}
