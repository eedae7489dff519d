/*
 * Presents an EWF segment set as a read-only, seekable Stream backed by an EWF.Handle, so
 * DiscUtils can read the media as one flat disk. Length is the media size, read once in the
 * constructor. Position, Seek and Read all go through the handle's current offset. SetLength,
 * Flush and Write do nothing. IsL01Stream reports whether the media type is logical.
 */
using System.IO;

namespace IXVARO.Dps.ForensicImage
{
    public class EWFStream : Stream
    {
        /// <summary>
        /// Owned by this stream. Dispose closes and disposes it, then clears the field.
        /// </summary>
        private EWF.Handle _handle;
        private readonly long _len;

        /// <summary>
        /// Opens the given segment files for reading in the order supplied and caches the media
        /// size as Length.
        /// </summary>
        public EWFStream(string[] filenames)
        {
            _handle = new EWF.Handle();
            _handle.Open(filenames, (int)EWF.Handle.AccessFlags.Read);

            this._len = (long)this._handle.GetMediaSize();
        }

        public EWF.Handle GetHandle
        {
            get { return this._handle; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _handle != null)
            {
                _handle.Close();
                _handle.Dispose();
                _handle = null;
            }
            base.Dispose(disposing);
        }

        public override long Position
        {
            get { return _handle.GetOffset(); }
            // Setting the position is an absolute seek from the start of the media.
            set { Seek(value, SeekOrigin.Begin); }
        }

        public override long Length
        {
            get { return _len; }
        }

        public override void SetLength(long value)
        {
            // These streams are readonly, we cannot complete this request
        }

        public override void Flush()
        {
        }

        /// <summary>
        /// Every origin is converted to an absolute offset from Begin before it reaches the handle,
        /// and the handle's result is returned. An unknown origin throws ApplicationException.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    return _handle.SeekOffset(offset, origin);
                case SeekOrigin.Current:
                    // A Current seek adds the offset to the handle's offset: at position 100,
                    // offset 20 moves to 120.
                    var pos = _handle.GetOffset();
                    pos += offset;
                    return _handle.SeekOffset(pos, SeekOrigin.Begin);

                case SeekOrigin.End:
                    // An End offset is added to the length: offset -10 on 1000-byte media
                    // seeks to 990.
                    return _handle.SeekOffset(this._len + offset, SeekOrigin.Begin);
                default:
                    throw new System.ApplicationException("Unsupported SeekOrigin");
            }
        }

        /// <summary>
        /// Reads from the handle's current offset. With offset 0 the handle fills the caller's
        /// buffer directly. Otherwise a temporary buffer of count bytes is filled and only the
        /// bytes actually read are copied in at offset. Example: offset 16 and 300 bytes read fills
        /// buffer[16..315].
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (offset == 0)
                return _handle.ReadBuffer(buffer, count);

            var temp = new byte[count];
            int read = _handle.ReadBuffer(temp, count);
            if (read > 0)
                System.Array.Copy(temp, 0, buffer, offset, read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Not implemented
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanTimeout
        {
            get { return false; }
        }

        public bool IsL01Stream()
        {
            // True when the handle reports logical media, which is how L01 evidence is told apart.
            return this._handle.GetMediaType() == (int)EWF.Handle.MediaType.EWF_MEDIA_TYPE_LOGICAL;
        }
    }
}
