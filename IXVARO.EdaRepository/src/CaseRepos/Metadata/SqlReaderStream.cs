using System;
using System.Data.Common;
using System.IO;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    /// <summary>
    /// A read-only stream over one binary column of the current row of a data reader, read in
    /// order with GetBytes (so it works with CommandBehavior.SequentialAccess). The stream owns the
    /// reader: disposing the stream disposes the reader (and, with CloseConnection, its connection).
    /// </summary>
    internal sealed class SqlReaderStream : Stream
    {
        private readonly DbDataReader Reader;
        private readonly int Ordinal;
        private long position;

        internal SqlReaderStream(DbDataReader reader, int ordinal)
        {
            Reader = reader;
            Ordinal = ordinal;
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => position;
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var read = (int)Reader.GetBytes(Ordinal, position, buffer, offset, count);
            position += read;
            return read;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Reader.Dispose();
            }

            base.Dispose(disposing);
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
