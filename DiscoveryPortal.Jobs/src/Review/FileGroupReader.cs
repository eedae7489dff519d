/*
 * Two readers turn in-memory inputs into an async stream of file groups without real asynchronous
 * work. One yields the given groups unchanged. The other turns each directory of each named group
 * into its own group, listing every file beneath it, subfolders included.
 */
using DiscoveryPortal.Domain.Native;
using VELMELIA.Communicator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DiscoveryPortal.Jobs.Review
{
    internal sealed class FileGroupReader : IFileGroupReader
    {
        private readonly IEnumerable<FileGroup> fileGroups;

        public FileGroupReader(IEnumerable<FileGroup> fileGroups)
        {
            this.fileGroups = fileGroups;
        }

        public async IAsyncEnumerable<FileGroup> ReadAll()
        {
            // Gives the async iterator an await that completes at once, so enumeration runs
            // synchronously.
            await Task.CompletedTask;
            foreach (var fileGroup in this.fileGroups)
            {
                yield return fileGroup;
            }
        }
    }

    internal sealed class DirectoryGroupReader : IFileGroupReader
    {
        private readonly IEnumerable<DirectoryGroup> directoryGroups;

        public DirectoryGroupReader(IEnumerable<DirectoryGroup> directoryGroups)
        {
            this.directoryGroups = directoryGroups;
        }

        public async IAsyncEnumerable<FileGroup> ReadAll()
        {
            await Task.CompletedTask;
            foreach (var (name, directories) in this.directoryGroups)
            {
                foreach (var directory in directories)
                {
                    var files = new List<NativeFile>();
                    var directoryInfo = new DirectoryInfo((string)directory);

                    // This enumeration is lazy and gets walked twice: once by the check below and
                    // once when the files are collected.
                    var filesInDirectory = directoryInfo.EnumerateFiles("*.*", SearchOption.AllDirectories);
                    // If every file sits directly in the directory, or the directory is empty, the
                    // parent becomes the source. For files only in C:\in\a, the source is C:\in.
                    var sourceDirectory = filesInDirectory.All(d => d.DirectoryName == (string)directory)
                        ? new NativeDirectory(directoryInfo.Parent.FullName) 
                        : directory;

                    files.AddRange(filesInDirectory.Select(file => new NativeFile(file.FullName)));
                    
                    // Each directory of a group yields a separate group that repeats the group's
                    // name.
                    yield return new FileGroup(name, sourceDirectory, files);
                }
            }
        }
    }
}
