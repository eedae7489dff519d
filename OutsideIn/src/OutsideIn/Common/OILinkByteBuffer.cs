using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using OutsideIn.Common.Interface;

namespace OutsideIn.Common
{
    /// <summary>
    /// A fixed-size byte buffer with a position and a limit, used for the message headers and the
    /// raw data that follows a message on the pipe or in shared memory. Integers are little-endian,
    /// as BitConverter writes them for the shared-memory header.
    /// </summary>
    public class OILinkByteBuffer : IOILinkByteBuffer
    {
        private int _Limit;

        public OILinkByteBuffer(int size)
        {
            Buffer = new Byte[size];
            _Limit = size;
        }

        public Byte[] Buffer { get; set; }

        /// <summary>
        /// End of the valid data; starts at Size.
        /// </summary>
        public int Limit
        {
            get { return _Limit; }
            set { _Limit = value; }
        }

        public int Position { get; set; }

        public int Remaining
        {
            get { return Limit - Position; }
        }

        public int Size
        {
            get { return Buffer.Length; }
        }

        /// <summary>
        /// Reads nCount bytes from the view's current position into the start of the buffer.
        /// </summary>
        public int CopyToBuffer(MemoryMappedViewStream mmvs, int nCount)
        {
            return ReadFully(mmvs, 0, nCount);
        }

        /// <summary>
        /// Reads nCount bytes found at Offset in the view into the buffer at Position.
        /// </summary>
        public int FillBuffer(MemoryMappedViewStream rdr, int Offset, int nCount)
        {
            rdr.Seek(Offset, SeekOrigin.Begin);
            return ReadFully(rdr, Position, nCount);
        }

        /// <summary>
        /// Reads nCount bytes from the reader's underlying stream into the buffer at Position.
        /// Position is left where it was; returns the number of bytes read.
        /// </summary>
        public int FillBuffer(StreamReader rdr, int nCount)
        {
            return ReadFully(rdr.BaseStream, Position, nCount);
        }

        private int ReadFully(Stream stream, int offset, int nCount)
        {
            int total = 0;
            while (total < nCount)
            {
                int read = stream.Read(Buffer, offset + total, nCount - total);
                if (read <= 0)
                    break;
                total += read;
            }
            return total;
        }

        public Byte GetByte()
        {
            return Buffer[Position++];
        }

        public int GetInt()
        {
            int n = BitConverter.ToInt32(Buffer, Position);
            Position += 4;
            return n;
        }

        public bool hasRemaining()
        {
            return Remaining > 0;
        }

        public void PutByte(Byte b)
        {
            Buffer[Position++] = b;
        }

        public void PutInt(int n)
        {
            Array.Copy(BitConverter.GetBytes(n), 0, Buffer, Position, 4);
            Position += 4;
        }

        /// <summary>
        /// Writes the whole buffer to the writer's underlying stream.
        /// </summary>
        public void WriteBuffer(StreamWriter wrtr)
        {
            wrtr.Flush();
            wrtr.BaseStream.Write(Buffer, 0, Size);
        }

        /// <summary>
        /// Writes the bytes from Position to Limit and moves Position to Limit.
        /// </summary>
        public void WriteRemainingBytes(MemoryMappedViewStream mmvs)
        {
            mmvs.Write(Buffer, Position, Remaining);
            Position = Limit;
        }

        public void WriteRemainingBytes(StreamWriter wrtr)
        {
            wrtr.Flush();
            wrtr.BaseStream.Write(Buffer, Position, Remaining);
            Position = Limit;
        }
    }
}
