// Stand-in for NUnrar's RarArchive, RarArchiveEntry and RarExtractionException (NUnrar is the RAR
// reader that later became SharpCompress): opens a RAR archive from a stream and reads its entries
// through the served SharpCompress. An encrypted entry is not extracted: it raises
// RarExtractionException with NUnrar's message for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Readers;
using ScRarArchive = SharpCompress.Archives.Rar.RarArchive;
using ScRarArchiveEntry = SharpCompress.Archives.Rar.RarArchiveEntry;

namespace NUnrar
{
    public class RarArchive
    {
        private readonly ScRarArchive archive;

        private RarArchive(ScRarArchive archive)
        {
            this.archive = archive;
            Entries = archive.Entries.Select(e => new RarArchiveEntry(e)).ToList();
        }

        /// <summary>Opens the archive in <paramref name="stream"/>, which the caller keeps and
        /// closes.</summary>
        public static RarArchive Open(Stream stream)
        {
            return new RarArchive(ScRarArchive.Open(stream, new ReaderOptions { LeaveStreamOpen = true }));
        }

        public ICollection<RarArchiveEntry> Entries { get; }
    }

    public class RarArchiveEntry
    {
        public const string EncryptedEntryMessage = "Entry is password protected and cannot be extracted.";

        private readonly ScRarArchiveEntry entry;

        internal RarArchiveEntry(ScRarArchiveEntry entry)
        {
            this.entry = entry;
        }

        /// <summary>The entry's path in the archive.</summary>
        public string FilePath => entry.Key;

        public bool IsDirectory => entry.IsDirectory;

        public DateTime? LastModifiedTime => entry.LastModifiedTime;

        public long Size => entry.Size;

        public long CompressedSize => entry.CompressedSize;

        /// <summary>Writes the entry's data to the stream.</summary>
        public void WriteTo(Stream streamToWriteTo)
        {
            if (entry.IsEncrypted)
                throw new RarExtractionException(EncryptedEntryMessage);
            try
            {
                using (var data = entry.OpenEntryStream())
                {
                    data.CopyTo(streamToWriteTo);
                }
            }
            catch (SharpCompress.Common.SharpCompressException ex)
            {
                throw new RarExtractionException(ex.Message, ex);
            }
        }

        /// <summary>Writes the entry's data to a file, replacing any file of that name.</summary>
        public void ExtractToFile(string path)
        {
            if (entry.IsEncrypted)
                throw new RarExtractionException(EncryptedEntryMessage);
            using (var output = File.Create(path))
            {
                WriteTo(output);
            }
            if (entry.LastModifiedTime.HasValue)
                File.SetLastWriteTime(path, entry.LastModifiedTime.Value);
        }
    }

    public class RarExtractionException : Exception
    {
        public RarExtractionException(string message) : base(message)
        {
        }

        public RarExtractionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
