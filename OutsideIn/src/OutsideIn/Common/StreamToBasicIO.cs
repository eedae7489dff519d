using OutsideIn.Common.Interface;
using System;
using System.IO;

namespace OutsideIn.Common
{
    /// <summary>
    /// Use a .Net Stream to extract the data for the Outside In SDK.
    /// </summary>
    public class StreamToBasicIO : IBasicIO
    {
        /// <summary>
        /// The Stream that was passed in.
        /// </summary>
        private Stream _Stream;
        /// <summary>
        /// The name of the file that the Stream is based on or NULL if that is not true.
        /// </summary>
        private string _Filename;
        /// <summary>
        /// If the flag to check on file close is true this case will be true and call close
        /// at that time.
        /// </summary>
        private bool _CloseFileOnCompletion;
        /// <summary>
        /// Create an Stream to Basic I/O bridging instance for the Outside In SDK using the
        /// passed Stream.
        /// 
        /// The CloseFileOnCompletion is for the case where this is not used directly in a file situation.
        /// We can let the user know if we should call close on the file when we are done.  This case is
        /// for a situation where the user has retrieved the file from some thing like SQL Server.  This
        /// generally is used internally by the SDK to save some user code from being required.
        /// </summary>
        /// <param name="Reader">Read Stream that the StreamToBasicIO will read from.</param>
        /// <param name="Filename">Name of the base file if that was the source of the Stream object.</param>
        /// <param name="CloseFileOnCompletion">True then close at the end of the read operation. False call close separately.</param>
        public StreamToBasicIO(Stream Reader, string Filename, bool CloseFileOnCompletion = false)
        {
            _Stream = Reader;
            _Filename = Filename;
            _CloseFileOnCompletion = CloseFileOnCompletion;
        }
        /// <summary>
        /// This is redundant and could be removed for a change to the interface.
        /// </summary>
        public void Open()
        {
            // Do nothing nothing to do.  The underlying Stream is assumed to be open at this point.
        }
        /// <summary>
        /// Per the .Net stream API.
        /// </summary>
        /// <returns>True this is readable stream. False this is not a readable Stream object.</returns>
        public bool CanRead()
        {
            return _Stream.CanRead;
        }
        /// <summary>
        /// Per the .Net stream API.
        /// </summary>
        /// <returns>True this is a writable stream. False this is not a writable Stream object.</returns>
        public bool canWrite()
        {
            return _Stream.CanWrite;
        }
        /// <summary>
        /// Read from a specific position and increment that position.
        /// </summary>
        /// <param name="position">Position to read from.</param>
        /// <param name="buf">The buffer to fill with the data at that position.</param>
        /// <returns>Return the number of bytes read.</returns>
        public int readAt(long position, IOILinkByteBuffer buf)
        {
            // Every read seeks first, so this needs a seekable stream; reads never depend on where
            // the last read or write left off.
            _Stream.Position = position;

            // The read lands after any bytes already in the buffer and asks only for the room
            // left, so a buffer already at Size requests zero bytes and returns 0.
            var rv = _Stream.Read(buf.Buffer, buf.Position, buf.Size - buf.Position);
            // The buffer position advances by what was actually read, which may be fewer bytes
            // than requested, so a caller can issue another read to fill the rest.
            buf.Position += rv;
            return rv;
        }
        /// <summary>
        /// Position to position and write number bytes in buffer.
        /// </summary>
        /// <param name="position">Position to write the buffer to.</param>
        /// <param name="buf">The buffer to read and then write.</param>
        public void writeAt(long position, IOILinkByteBuffer buf)
        {
            _Stream.Position = position;
            // The whole buffer from index zero to Size is written, whatever its Position says,
            // unlike readAt which honours Position.
            _Stream.Write(buf.Buffer, 0, buf.Size);
        }

        public void writeAtCurPosition(IOILinkByteBuffer buf)
        {
            // Writes at wherever the stream currently sits, so results depend on the order of
            // earlier reads, writes and seeks.
            _Stream.Write(buf.Buffer, 0, buf.Size);
        }
        /// <summary>
        /// Based on the size of the underlying Stream.
        /// </summary>
        public long getSize()
        {
            return _Stream.Length;
        }
        /// <summary>
        /// Close the underlying Stream.
        /// </summary>
        public void close()
        {
            // When the flag is false the caller keeps ownership and must close the stream itself;
            // calling this method then does nothing.
            if (_CloseFileOnCompletion)
            {
                _Stream?.Close();
            }
        }
        /// <summary>
        /// Get the underlying file info if there is one.  NULL is returned when there is
        /// no underlying File for the Stream.
        /// </summary>
        /// <returns>The populated underlying File Info, or NULL if there is no underlying file.</returns>
        public FileInfo getUnderlyingFile()
        {
            // A stream built without a file name reports no file, even when it is in fact a file
            // stream.
            if (_Filename != null)
            {
                return new FileInfo(_Filename);
            }
            return default;
        }

        public string getUnderlyingFileName()
        {
            return _Filename;
        }

        public void writeAtCurPosition(string strData)
        {
            // Text is always written as UTF-8 bytes with no byte order mark and no length prefix.
            var buf = System.Text.Encoding.UTF8.GetBytes(strData);
           
            _Stream?.Write(buf, 0, buf.Length);

        }

        public void writeAt(long position, string strData)
        {
            // The seek happens outside the null check in writeAtCurPosition, so a null stream
            // fails here rather than being skipped.
            _Stream.Position = position;
            this.writeAtCurPosition(strData);
        }

        public Stream getStream()
        {
            return _Stream;
        }
    }
}
