/*
 * Creates a throwaway set of same-sized text files in a fresh random folder under application
 * data, and removes that folder later. The constructor only fixes the path. GenerateAsync creates
 * the folder, writes the files and sets the generated flag. Dispose checks that flag before
 * cleaning up, so a generator that was never used or is already cleaned is left alone.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Threading.Tasks;
using CallaRo.Azure.Interfaces.Diagnostic;

namespace CallaRo.Azure.Diagnostic
{
    internal class ThroughputCheckTestDataGenerator : IThroughputCheckTestDataGenerator, IDisposable
    {
        private readonly IFileSystem _fileSystem;
        private readonly IFileWriter _fileWriter;

        private int FilesCount { get; }
        private int FileSize { get; }
        private bool IsGenerated { get; set; }

        public string Location { get; }

        /// <summary>
        /// Both counts must be positive, or ArgumentException is thrown; a null file system or
        /// writer falls back to the real one.
        /// </summary>
        public ThroughputCheckTestDataGenerator(int fileSize, int filesCount, IFileSystem fileSystem = null, IFileWriter fileWriter = null)
        {
            if (fileSize <= 0 || filesCount <= 0)
            {
                throw new ArgumentException("Options fileSize and filesCount must be greater than 0.");
            }

            FileSize = fileSize;
            FilesCount = filesCount;
            _fileSystem = fileSystem ?? new FileSystem();
            _fileWriter = fileWriter ?? new FileWriter();

            var location = GenerateRootDirectoryPath();
            // Files go into a "files" subfolder, so its parent is the random folder that cleanup
            // deletes whole.
            Location = System.IO.Path.Combine(location, "files");
        }

        public async Task GenerateAsync()
        {
            _fileSystem.Directory.CreateDirectory(Location);
            await CreateFileSetAsync();
            IsGenerated = true;
        }

        public void CleanTransferredFilesOnLocal()
        {
            string directoryPath = null;
            try
            {
                directoryPath = _fileSystem.Directory.GetParent(Location)?.FullName;
                if (!string.IsNullOrEmpty(directoryPath) && _fileSystem.Directory.Exists(directoryPath))
                {
                    _fileSystem.Directory.Delete(directoryPath,true);
                }
                IsGenerated = false;
            }
            catch (Exception ex)
            {
                // When the parent path could not be found, the message points at the fixed
                // application-data folder instead.
                string path = string.IsNullOrEmpty(directoryPath) ? @"%AppData%\Relativity\TransferApi" : directoryPath;
                throw new InvalidOperationException($"Test data could not be removed from disk. You might need to remove it manually from '{path}'.", ex);
            }
        }

        public void Dispose()
        {
            if (IsGenerated)
            {
                CleanTransferredFilesOnLocal();
            }
        }

        /// <summary>
        /// Each call adds a new random name, so the path differs for each generator instance.
        /// </summary>
        private string GenerateRootDirectoryPath()
        {
            var location = _fileSystem.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Relativity", "TransferApi");
            var random = _fileSystem.Path.GetRandomFileName();
            return System.IO.Path.Combine(location, random);
        }

        private async Task CreateFileSetAsync()
        {
            // Each file holds its own name, " - ", then FileSize asterisks, so it is longer than
            // FileSize: with FileSize 3 the first file holds "small file 0.txt - ***", which is 22
            // characters.
            var content = new string('*', FileSize);
            for (var i = 0; i < FilesCount; i++)
            {
                var fileName = $"small file {i}.txt";
                var filePath = System.IO.Path.Combine(Location, fileName);
                await _fileWriter.WriteTextAsync(filePath, $"{fileName} - {content}", FileMode.Create);
            }
        }
    }
}
