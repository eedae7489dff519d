// Stand-in for Aspose.Zip's Archive, ArchiveEntry, ArchiveEntrySettings and License. Reading and
// writing is handed on to System.IO.Compression.ZipArchive. An archive opened from a file reads
// its entries (and their contents) into memory; an archive being built keeps the source streams
// of its entries and reads them only when Save is called, as the library does.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Aspose.Zip
{
    /// <summary>A licence stream is not accepted (AsposeStandIn.LicenseRefusal).</summary>
    public class License
    {
        public void SetLicense(Stream licenseStream) => throw AsposeStandIn.LicenseRefusal.NotAccepted();
    }

    public class ArchiveEntry
    {
        private readonly Func<Stream> _open;

        internal ArchiveEntry(string name, Func<Stream> open)
        {
            Name = name;
            _open = open;
        }

        public string Name { get; }

        /// <summary>A stream over the entry's uncompressed contents.</summary>
        public Stream Open()
        {
            return _open();
        }
    }

    public class Archive : IDisposable
    {
        private readonly List<ArchiveEntry> _entries = new List<ArchiveEntry>();
        private readonly List<KeyValuePair<string, Stream>> _sources = new List<KeyValuePair<string, Stream>>();

        public Archive()
        {
        }

        public Archive(Saving.ArchiveEntrySettings defaultEntrySettings)
        {
        }

        /// <summary>Opens a zip file; a file that is not a zip archive throws InvalidDataException.</summary>
        public Archive(string path)
        {
            using (var file = File.OpenRead(path))
            using (var zip = new ZipArchive(file, ZipArchiveMode.Read))
            {
                foreach (var entry in zip.Entries)
                {
                    var data = new MemoryStream();
                    using (var s = entry.Open())
                    {
                        s.CopyTo(data);
                    }

                    var bytes = data.ToArray();
                    _entries.Add(new ArchiveEntry(entry.FullName, () => new MemoryStream(bytes, false)));
                }
            }
        }

        public IList<ArchiveEntry> Entries => _entries;

        /// <summary>Adds an entry whose contents are read from <paramref name="source"/> at Save time.</summary>
        public ArchiveEntry CreateEntry(string name, Stream source)
        {
            _sources.Add(new KeyValuePair<string, Stream>(name, source));
            var entry = new ArchiveEntry(name, () => { source.Position = 0; return source; });
            _entries.Add(entry);
            return entry;
        }

        public void Save(string destinationFileName)
        {
            using (var file = File.Create(destinationFileName))
            {
                Save(file);
            }
        }

        /// <summary>Writes the archive to the stream and leaves the stream open.</summary>
        public void Save(Stream output)
        {
            using (var zip = new ZipArchive(output, ZipArchiveMode.Create, true))
            {
                foreach (var source in _sources)
                {
                    var entry = zip.CreateEntry(source.Key, CompressionLevel.Optimal);
                    using (var target = entry.Open())
                    {
                        if (source.Value.CanSeek)
                        {
                            source.Value.Position = 0;
                        }

                        source.Value.CopyTo(target);
                    }
                }
            }

            output.Flush();
        }

        public void Dispose()
        {
        }
    }
}

namespace Aspose.Zip.Saving
{
    public class ArchiveEntrySettings
    {
    }
}
