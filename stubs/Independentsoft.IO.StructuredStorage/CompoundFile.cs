// Stand-in for Independentsoft.IO.StructuredStorage (Independentsoft's compound-file library, not
// served by any registry): CompoundFile reads a whole OLE compound file into memory as a tree of
// storages and streams, the way the callers walk it (Root.DirectoryEntries, Storage, Stream.Buffer).
// The reading and writing (GetBytes) are done by the served OpenMcdf package; a new CompoundFile()
// starts an empty tree that the callers fill and write out.
using System;
using System.Collections.Generic;
using OpenMcdf;

namespace Independentsoft.IO.StructuredStorage
{
    public class CompoundFile
    {
        public CompoundFile()
        {
            Root = new RootDirectoryEntry();
        }

        /// <summary>Reads every storage and stream of the compound file in <paramref name="stream"/>;
        /// the stream is left open. A stream that is no compound file throws.</summary>
        public CompoundFile(System.IO.Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            Root = new RootDirectoryEntry();
            try
            {
                using (var root = RootStorage.Open(stream, StorageModeFlags.LeaveOpen))
                {
                    Root.Name = root.EntryInfo.Name;
                    ReadEntries(root, Root.DirectoryEntries);
                }
            }
            catch (Exception ex) when (ex is OpenMcdf.FileFormatException || ex is FormatException || ex is System.IO.EndOfStreamException || ex is System.IO.InvalidDataException)
            {
                throw new InvalidFileFormatException("The stream holds no valid compound file: " + ex.Message, ex);
            }
        }

        /// <summary>The tree written out as a compound file (version 3, 512-byte sectors).</summary>
        public byte[] GetBytes()
        {
            using (var output = new System.IO.MemoryStream())
            {
                using (var root = RootStorage.Create(output, OpenMcdf.Version.V3, StorageModeFlags.LeaveOpen))
                {
                    WriteEntries(Root.DirectoryEntries, root);
                }
                return output.ToArray();
            }
        }

        private static void WriteEntries(DirectoryEntryList source, OpenMcdf.Storage target)
        {
            foreach (var entry in source)
            {
                if (entry is Storage storage)
                {
                    WriteEntries(storage.DirectoryEntries, target.CreateStorage(entry.Name));
                }
                else if (entry is Stream stream)
                {
                    using (CfbStream data = target.CreateStream(entry.Name))
                    {
                        if (stream.Buffer != null) data.Write(stream.Buffer, 0, stream.Buffer.Length);
                    }
                }
            }
        }

        public RootDirectoryEntry Root { get; }

        private static void ReadEntries(OpenMcdf.Storage source, DirectoryEntryList target)
        {
            foreach (EntryInfo info in source.EnumerateEntries())
            {
                if (info.Type == EntryType.Storage)
                {
                    var storage = new Storage { Name = info.Name };
                    ReadEntries(source.OpenStorage(info.Name), storage.DirectoryEntries);
                    target.Add(storage);
                }
                else
                {
                    using (CfbStream data = source.OpenStream(info.Name))
                    {
                        var buffer = new byte[data.Length];
                        int read = 0;
                        while (read < buffer.Length)
                        {
                            int n = data.Read(buffer, read, buffer.Length - read);
                            if (n <= 0) break;
                            read += n;
                        }
                        if (read < buffer.Length) Array.Resize(ref buffer, read);
                        target.Add(new Stream(info.Name, buffer));
                    }
                }
            }
        }
    }

    /// <summary>A storage or stream in a compound file.</summary>
    public abstract class DirectoryEntry
    {
        public string Name { get; set; }

        /// <summary>Bytes held by the entry itself: a stream's length; 0 for a storage.</summary>
        public virtual long Size => 0;
    }

    /// <summary>The entries of one storage, in file order; a name looks one up (case-insensitive,
    /// as compound-file names are), or gives null.</summary>
    public class DirectoryEntryList : List<DirectoryEntry>
    {
        public DirectoryEntry this[string name]
        {
            get
            {
                foreach (var entry in this)
                {
                    if (string.Equals(entry.Name, name, StringComparison.OrdinalIgnoreCase))
                        return entry;
                }
                return null;
            }
        }

        /// <summary>The first stream of that name (case-insensitive) in this list, or with
        /// <paramref name="recursive"/> also in the storages below it; null when there is none.</summary>
        public Stream FindStream(string name, bool recursive)
        {
            foreach (var entry in this)
            {
                if (entry is Stream stream && string.Equals(entry.Name, name, StringComparison.OrdinalIgnoreCase))
                    return stream;
            }
            if (recursive)
            {
                foreach (var entry in this)
                {
                    var found = (entry as Storage)?.DirectoryEntries.FindStream(name, true);
                    if (found != null) return found;
                }
            }
            return null;
        }
    }

    public class Storage : DirectoryEntry
    {
        public DirectoryEntryList DirectoryEntries { get; } = new DirectoryEntryList();
    }

    public class RootDirectoryEntry : DirectoryEntry
    {
        public RootDirectoryEntry()
        {
            Name = "Root Entry";
        }

        public DirectoryEntryList DirectoryEntries { get; } = new DirectoryEntryList();
    }

    public class Stream : DirectoryEntry
    {
        public Stream(string name, byte[] buffer)
        {
            Name = name;
            Buffer = buffer;
        }

        public byte[] Buffer { get; set; }

        /// <summary>The stream's data as a read-only System.IO.Stream.</summary>
        public System.IO.Stream GetStream()
        {
            return new System.IO.MemoryStream(Buffer ?? new byte[0], false);
        }

        public override long Size => Buffer?.LongLength ?? 0;
    }

    /// <summary>Raised when the data read is no compound file.</summary>
    public class InvalidFileFormatException : Exception
    {
        public InvalidFileFormatException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
