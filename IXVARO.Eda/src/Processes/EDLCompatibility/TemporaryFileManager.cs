using System;
using System.Collections.Generic;
using System.IO;

namespace IXVARO.Eda.Processes.EDLCompatibility
{
    /// <summary>
    /// Hands out temporary file names in a folder of its own under the system temp folder;
    /// CleanUp deletes the files handed out so far, Dispose also removes the folder.
    /// </summary>
    public sealed class TemporaryFileManager : IDisposable
    {
        private readonly string _directory;
        private readonly List<string> _files = new List<string>();

        public TemporaryFileManager(string name)
        {
            _directory = Path.Combine(Path.GetTempPath(), name);
            Directory.CreateDirectory(_directory);
        }

        /// <summary>
        /// A new, unused file name with the given extension (".eml", ".msg").
        /// </summary>
        public string GetTempFileName(string extension)
        {
            var path = Path.Combine(_directory, Guid.NewGuid().ToString("N") + extension);
            _files.Add(path);
            return path;
        }

        public void CleanUp()
        {
            foreach (var file in _files)
            {
                try
                {
                    if (File.Exists(file))
                        File.Delete(file);
                }
                catch (IOException)
                {
                    // A file still held open stays until the next clean-up.
                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }
            }
            _files.RemoveAll(f => !File.Exists(f));
        }

        public void Dispose()
        {
            CleanUp();
            try
            {
                if (Directory.Exists(_directory) && Directory.GetFileSystemEntries(_directory).Length == 0)
                    Directory.Delete(_directory);
            }
            catch (IOException)
            {
            }
        }
    }
}
