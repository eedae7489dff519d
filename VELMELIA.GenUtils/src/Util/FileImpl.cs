/*
 * Instance wrapper over System.IO file operations, used through IFile, with sync and async
 * variants for reading and writing whole files as text or lines. The async variants open a
 * FileStream in asynchronous, sequential-scan mode and wrap it in a StreamReader or StreamWriter.
 * Disposing that reader or writer flushes the data and closes the file before the task completes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace VELMELIA.GenUtils.Util
{
    public class FileImpl : IFile
    {
        /// <summary>
        /// Asks the OS for overlapped I/O and hints that the file is read from start to end.
        /// </summary>
        private const FileOptions AsyncFileOptions = FileOptions.Asynchronous | FileOptions.SequentialScan;
        private const int FileAccessBufferSize = 4096;

        /// <summary>
        /// Returns false without touching the disk when the path has no directory part; for
        /// example, "data.txt" gives an empty directory name. Otherwise it creates any missing
        /// folders, then creates or opens the file.
        /// </summary>
        public bool Create(string path)
        {
            var directory = Path.GetDirectoryName(path);

            if (string.IsNullOrEmpty(directory))
            {
                return false;
            }

            Directory.CreateDirectory(directory);

            // OpenOrCreate leaves an existing file's contents unchanged, and the stream is
            // disposed at once so the file is not held open.
            using (new FileStream(path, FileMode.OpenOrCreate))
            {
                // empty to ensure file is closed after creation
            }

            return true;
        }

        public void Delete(string path)
        {
            File.Delete(path);
        }

        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public FileAttributes GetAttributes(string path)
        {
            return File.GetAttributes(path);
        }

        public void Move(string sourcePath, string destPath)
        {
            File.Move(sourcePath, destPath);
        }

        public IEnumerable<string> ReadAllLines(string path)
        {
            return File.ReadAllLines(path);
        }

        public async Task<IEnumerable<string>> ReadAllLinesAsync(string path)
        {
            var fileLines = new List<string>();

            // FileShare.Read lets other readers open the file at the same time, but not writers.
            using (var sourceStream = new FileStream(
                path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                FileAccessBufferSize,
                AsyncFileOptions))
            using (var reader = new StreamReader(sourceStream, detectEncodingFromByteOrderMarks: true))
            {
                string line;

                // ConfigureAwait(false) resumes each read off the caller's synchronization
                // context. The loop ends when ReadLineAsync returns null at end of stream.
                while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
                {
                    fileLines.Add(line);
                }
            }

            return fileLines;
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public async Task<string> ReadAllTextAsync(string path)
        {
            using (var sourceStream = new FileStream(
                path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                FileAccessBufferSize,
                AsyncFileOptions))
            using (var reader = new StreamReader(sourceStream))
            {
                var messageData = await reader.ReadToEndAsync().ConfigureAwait(false);
                return messageData;
            }
        }

        public void WriteAllLines(string path, IEnumerable<string> contents)
        {
            File.WriteAllLines(path, contents);
        }

        public async Task WriteAllLinesAsync(string path, IEnumerable<string> contents)
        {
            // FileMode.Create truncates an existing file, and FileShare.None blocks all other
            // access until the writer is disposed.
            using (var sourceStream = new FileStream(
                path,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None,
                FileAccessBufferSize,
                AsyncFileOptions))
            using (var writer = new StreamWriter(sourceStream))
            {
                // The contents are enumerated lazily, one line at a time, while the file is still
                // open.
                foreach (var line in contents)
                {
                    await writer.WriteLineAsync(line).ConfigureAwait(false);
                }
            }
        }

        public void WriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }

        public async Task WriteAllTextAsync(string path, string contents)
        {
            using (var sourceStream = new FileStream(
                path,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None,
                FileAccessBufferSize,
                AsyncFileOptions))
            using (var writer = new StreamWriter(sourceStream))
            {
                await writer.WriteAsync(contents).ConfigureAwait(false);
            }
        }
    }
}
