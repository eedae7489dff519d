using System;
using System.Data;
using System.IO;
using VELMELIA.GenUtils.Sql;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    /// <summary>
    /// A write-only stream that sends each block written to it to the database: the block becomes
    /// the value of one varbinary parameter and the (appending) command runs once per block.
    /// </summary>
    internal sealed class SqlStreamUpload : Stream
    {
        private readonly NonQueryExecutor Executor;
        private readonly string ParameterName;
        private long position;

        internal SqlStreamUpload(NonQueryExecutor executor, string parameterName)
        {
            Executor = executor;
            ParameterName = parameterName;
        }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => position;

        public override long Position
        {
            get => position;
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Each nonzero write is one command round trip, so the caller's block size sets the
        /// command count. For example, CopyTo with its default 81920-byte buffer sends 1 MB in 13
        /// commands.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (count == 0)
            {
                return;
            }

            // The block is copied at its exact length, so the parameter never carries bytes past
            // count and the caller may reuse its buffer.
            var block = new byte[count];
            Buffer.BlockCopy(buffer, offset, block, 0, count);

            Executor.AddOrUpdateParameter(ParameterName, block, SqlDbType.VarBinary, -1).Execute();
            // Advanced only after Execute returns, so a block that fails is not counted in Length.
            position += count;
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
