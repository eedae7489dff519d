using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpCompress.Archives.Rar;
using SharpCompress.Readers;

namespace IXVARO.RarUtils
{
    /// <summary>
    /// Reads a RAR archive on disk: its file headers (directories left out) and the extraction of one
    /// file by its index in FileHeaders. Passwords are tried in this order: the known ones
    /// (KnownFilePassword, KnownArchivePassword), then PasswordList. An archive whose headers are
    /// encrypted and that no password opens raises EncryptedArchiveException; a file entry that no
    /// password decrypts raises EncryptedFileException.
    /// </summary>
    public class Unrar : IDisposable
    {
        private List<RARFileInfo> fileHeaders;

        public Unrar(string archivePathName)
        {
            ArchivePathName = archivePathName;
        }

        public string ArchivePathName { get; set; }

        public IEnumerable<string> PasswordList { get; set; } = Enumerable.Empty<string>();

        /// <summary>The password that opened the archive's encrypted headers (or one set
        /// beforehand); null while none is known.</summary>
        public string KnownArchivePassword { get; set; }

        public string KnownFilePassword { get; set; }

        /// <summary>The password that decrypted the file extracted last; null when it needed
        /// none.</summary>
        public string DetectedFilePassword { get; private set; }

        public ICollection<RARFileInfo> FileHeaders => fileHeaders;

        public void ReadAllFileHeaders()
        {
            using (var archive = OpenArchive())
            {
                fileHeaders = archive.Entries
                    .Where(e => !e.IsDirectory)
                    .Select((e, i) => new RARFileInfo(e.Key, e.LastModifiedTime ?? DateTime.MinValue, e.CompressedSize, e.Size, i + 1))
                    .ToList();
            }
        }

        /// <summary>Extracts the file at <paramref name="index"/> (zero-based, in FileHeaders) to
        /// <paramref name="destinationName"/> and returns its header.</summary>
        public RARFileInfo Extract(int index, string destinationName)
        {
            if (fileHeaders == null)
                ReadAllFileHeaders();
            if (index < 0 || index >= fileHeaders.Count)
                throw new ArgumentOutOfRangeException(nameof(index), index, "No file at this index in the archive.");

            DetectedFilePassword = null;
            var header = fileHeaders[index];
            bool encrypted;
            using (var archive = OpenArchive())
            {
                encrypted = FindEntry(archive, index).IsEncrypted;
                if (!encrypted)
                {
                    WriteEntry(FindEntry(archive, index), destinationName);
                    return header;
                }
            }

            foreach (var password in Candidates(KnownFilePassword, KnownArchivePassword))
            {
                try
                {
                    using (var archive = OpenArchive(password))
                    {
                        WriteEntry(FindEntry(archive, index), destinationName);
                    }
                    DetectedFilePassword = password;
                    return header;
                }
                catch (Exception ex) when (ex is SharpCompress.Common.SharpCompressException || ex is InvalidDataException)
                {
                    TryDelete(destinationName);
                }
            }
            throw new EncryptedFileException($"RAR entry \"{header.FileName}\" is password protected and no known password opens it.");
        }

        public void Dispose()
        {
            fileHeaders = null;
        }

        private RarArchive OpenArchive()
        {
            var archive = RarArchive.Open(ArchivePathName, new ReaderOptions { Password = KnownArchivePassword });
            try
            {
                // Reading the entries reads the headers, which fails here when they are encrypted.
                _ = archive.Entries.Count;
                return archive;
            }
            catch (SharpCompress.Common.CryptographicException)
            {
                archive.Dispose();
            }

            foreach (var password in Candidates(KnownArchivePassword))
            {
                RarArchive attempt = null;
                try
                {
                    attempt = RarArchive.Open(ArchivePathName, new ReaderOptions { Password = password });
                    _ = attempt.Entries.Count;
                    KnownArchivePassword = password;
                    return attempt;
                }
                catch (Exception ex) when (ex is SharpCompress.Common.SharpCompressException || ex is InvalidDataException)
                {
                    attempt?.Dispose();
                }
            }
            throw new EncryptedArchiveException($"The RAR archive \"{ArchivePathName}\" has encrypted headers and no known password opens it.");
        }

        private RarArchive OpenArchive(string password)
        {
            var archive = RarArchive.Open(ArchivePathName, new ReaderOptions { Password = password });
            _ = archive.Entries.Count;
            return archive;
        }

        private static RarArchiveEntry FindEntry(RarArchive archive, int index)
        {
            return archive.Entries.Where(e => !e.IsDirectory).ElementAt(index);
        }

        private static void WriteEntry(RarArchiveEntry entry, string destinationName)
        {
            using (var data = entry.OpenEntryStream())
            using (var output = File.Create(destinationName))
            {
                data.CopyTo(output);
            }
            if (entry.LastModifiedTime.HasValue)
                File.SetLastWriteTime(destinationName, entry.LastModifiedTime.Value);
        }

        /// <summary>The passwords to try: the given known ones first, then PasswordList, each once,
        /// empty ones left out.</summary>
        private IEnumerable<string> Candidates(params string[] known)
        {
            return known.Concat(PasswordList ?? Enumerable.Empty<string>())
                .Where(p => !string.IsNullOrEmpty(p))
                .Distinct();
        }

        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path)) File.Delete(path);
            }
            catch (IOException)
            {
            }
        }
    }
}
