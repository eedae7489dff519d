using System;
using System.Collections.Generic;
using System.IO;

namespace IXVARO.Dps.ForensicImage
{
    /// <summary>
    /// A read-only, seekable stream over several streams laid end to end in the order they were
    /// added (the segments of a split image). It owns the streams and closes them with itself.
    /// </summary>
    public class MultiStream : Stream
    {
        private readonly List<Stream> _streams = new List<Stream>();
        private long _length;
        private long _position;

        /// <summary>
        /// Order of adding is order in the combined stream. The length is summed once here, so a
        /// segment that grows later is not counted.
        /// </summary>
        public void AddStream(Stream stream)
        {
            _streams.Add(stream);
            _length += stream.Length;
        }

        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => false;
        public override long Length => _length;

        public override long Position
        {
            get { return _position; }
            set { Seek(value, SeekOrigin.Begin); }
        }

        /// <summary>
        /// Walks the segments from the first on each call, so a read can span segments. For
        /// example, with two 100-byte segments at position 90 and count 20, it reads 10 bytes from
        /// the first and 10 from the second at its offset 0.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int total = 0;
            long segmentStart = 0;
            foreach (var stream in _streams)
            {
                if (count == 0)
                    break;
                long segmentEnd = segmentStart + stream.Length;
                if (_position < segmentEnd)
                {
                    // Set on every read, because segment positions are not kept in step with
                    // _position.
                    stream.Position = _position - segmentStart;
                    int wanted = (int)Math.Min(count, segmentEnd - _position);
                    int read = 0;
                    while (read < wanted)
                    {
                        int n = stream.Read(buffer, offset + read, wanted - read);
                        if (n == 0)
                            break;
                        read += n;
                    }
                    total += read;
                    offset += read;
                    count -= read;
                    _position += read;
                    // A short segment ends the read, so bytes from the next segment are never
                    // placed at the wrong offset.
                    if (read < wanted)
                        break;
                }
                segmentStart = segmentEnd;
            }
            return total;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // End-relative seeks use the summed length. Seeking past the end is allowed, and reads
            // there return 0.
            long target = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? _position + offset : _length + offset;
            if (target < 0)
                throw new IOException("Attempt to seek before the start of the stream.");
            _position = target;
            return _position;
        }

        public override void Flush()
        {
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("MultiStream is read-only.");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("MultiStream is read-only.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var stream in _streams)
                    stream.Dispose();
                _streams.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
