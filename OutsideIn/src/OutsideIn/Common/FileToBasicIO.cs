using System;
using System.IO;
using OutsideIn.Common.Interface;

namespace OutsideIn.Common
{
    /// <summary>
    /// A file as engine IO: a source opened for reading, or (forWrite) a sink that is created when
    /// the engine opens it. The stream is opened on first use.
    /// </summary>
    public class FileToBasicIO : IBasicIO
    {
        /// <summary>
        /// The file description is kept for the object's whole life; only the stream is opened and
        /// dropped.
        /// </summary>
        private readonly FileInfo _File;
        private readonly bool _ForWrite;
        private FileStream _Stream;

        public FileToBasicIO(FileInfo file, bool forWrite)
        {
            _File = file;
            _ForWrite = forWrite;
        }

        /// <summary>
        /// Every read, write and getStream goes through here, so the first of them opens the file
        /// even when Open was never called. getSize and close use the field directly and never open
        /// it.
        /// </summary>
        private FileStream Stream
        {
            get
            {
                if (_Stream == null)
                    Open();
                return _Stream;
            }
        }

        public void Open()
        {
            // Calling Open again while a stream is held does nothing.
            if (_Stream != null)
                return;
            if (_ForWrite)
            {
                // The parent folder is created first because FileMode.Create does not create
                // folders. An existing file is truncated to zero length, and other handles may
                // read it but not write it.
                _File.Directory?.Create();
                _Stream = new FileStream(_File.FullName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            }
            else
            {
                // FileMode.Open throws when the file is missing. FileShare.ReadWrite lets the file
                // be opened while another handle is still writing it.
                _Stream = new FileStream(_File.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
        }

        public bool CanRead()
        {
            return !_ForWrite;
        }

        public bool canWrite()
        {
            return _ForWrite;
        }

        /// <summary>
        /// Reads into buf from buf.Position up to Size, not Limit, and advances Position by the
        /// bytes read. One Read may return fewer bytes than asked for, and 0 at end of file.
        /// </summary>
        public int readAt(long position, IOILinkByteBuffer buf)
        {
            Stream.Position = position;
            var rv = Stream.Read(buf.Buffer, buf.Position, buf.Size - buf.Position);
            buf.Position += rv;
            return rv;
        }

        /// <summary>
        /// Writes the whole array, bytes 0 to Size, whatever Position and Limit say; buf.Position
        /// is not moved.
        /// </summary>
        public void writeAt(long position, IOILinkByteBuffer buf)
        {
            Stream.Position = position;
            Stream.Write(buf.Buffer, 0, buf.Size);
        }

        public void writeAt(long position, string strData)
        {
            Stream.Position = position;
            writeAtCurPosition(strData);
        }

        public void writeAtCurPosition(IOILinkByteBuffer buf)
        {
            Stream.Write(buf.Buffer, 0, buf.Size);
        }

        public void writeAtCurPosition(string strData)
        {
            // Strings are written as UTF-8 bytes with no byte order mark.
            var buf = System.Text.Encoding.UTF8.GetBytes(strData);
            Stream.Write(buf, 0, buf.Length);
        }

        public long getSize()
        {
            if (_Stream != null)
                return _Stream.Length;
            // Without an open stream the size comes from disk. Refresh is needed because FileInfo
            // caches Length, and a missing file counts as 0 instead of throwing.
            _File.Refresh();
            return _File.Exists ? _File.Length : 0;
        }

        public void close()
        {
            // close can be repeated. A later access opens the file again, and for a sink that
            // reopen uses FileMode.Create and empties what was written.
            _Stream?.Dispose();
            _Stream = null;
        }

        public FileInfo getUnderlyingFile()
        {
            return _File;
        }

        public string getUnderlyingFileName()
        {
            return _File.FullName;
        }

        public Stream getStream()
        {
            // The caller gets the stream that readAt and writeAt reposition, so its Position is
            // shared with them.
            return Stream;
        }
    }

    /// <summary>
    /// A named memory-mapped file that the caller made, described by its handle name, the file
    /// name it stands for and its size.
    /// </summary>
    public class OIMemMapFile : IOIMemMapFile
    {
        public string MemoryMappedHandleName { get; }

        public string Filename { get; }

        public long FileSize { get; }

        public OIMemMapFile(string memoryMappedHandleName, string filename, long fileSize)
        {
            MemoryMappedHandleName = memoryMappedHandleName;
            Filename = filename;
            FileSize = fileSize;
        }
    }

    /// <summary>
    /// A named memory-mapped file as a read-only engine source.
    /// </summary>
    public class MemMapFileToBasicIO : IBasicIO
    {
        private readonly IOIMemMapFile _Info;
        private System.IO.MemoryMappedFiles.MemoryMappedFile _Map;
        private Stream _Stream;

        public MemMapFileToBasicIO(IOIMemMapFile info)
        {
            _Info = info;
        }

        /// <summary>
        /// The handle name the engine opens the same mapping by.
        /// </summary>
        public string getMemoryMapFileName()
        {
            return _Info.MemoryMappedHandleName;
        }

        private Stream Stream
        {
            get
            {
                if (_Stream == null)
                    Open();
                return _Stream;
            }
        }

        public void Open()
        {
            if (_Stream != null)
                return;
            // OpenExisting throws when no mapping of that name exists. The view covers bytes 0 to
            // FileSize only, so reads past FileSize get nothing.
            _Map = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting(_Info.MemoryMappedHandleName, System.IO.MemoryMappedFiles.MemoryMappedFileRights.Read);
            _Stream = _Map.CreateViewStream(0, _Info.FileSize, System.IO.MemoryMappedFiles.MemoryMappedFileAccess.Read);
        }

        public bool CanRead()
        {
            return true;
        }

        public bool canWrite()
        {
            return false;
        }

        public int readAt(long position, IOILinkByteBuffer buf)
        {
            Stream.Position = position;
            var rv = Stream.Read(buf.Buffer, buf.Position, buf.Size - buf.Position);
            buf.Position += rv;
            return rv;
        }

        public void writeAt(long position, IOILinkByteBuffer buf)
        {
            throw new NotSupportedException("A memory-mapped source is read-only");
        }

        public void writeAt(long position, string buf)
        {
            throw new NotSupportedException("A memory-mapped source is read-only");
        }

        public void writeAtCurPosition(IOILinkByteBuffer buf)
        {
            throw new NotSupportedException("A memory-mapped source is read-only");
        }

        public void writeAtCurPosition(string strData)
        {
            throw new NotSupportedException("A memory-mapped source is read-only");
        }

        public long getSize()
        {
            // Taken from the description; the mapping is not opened to answer this.
            return _Info.FileSize;
        }

        public void close()
        {
            // The view is disposed before the map it was created from. Nulling both lets a later
            // access open them again.
            _Stream?.Dispose();
            _Map?.Dispose();
            _Stream = null;
            _Map = null;
        }

        public FileInfo getUnderlyingFile()
        {
            // A null Filename gives a null FileInfo rather than an exception.
            return _Info.Filename == null ? null : new FileInfo(_Info.Filename);
        }

        public string getUnderlyingFileName()
        {
            return _Info.Filename;
        }

        public Stream getStream()
        {
            return Stream;
        }
    }
}
