/*
 * A byte array with Position, Limit, Remaining and Size. It has get and put calls for bytes and
 * ints, and fill and write helpers that move data to and from memory-mapped view streams,
 * StreamReader and StreamWriter.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace OutsideIn.Common.Interface
{
    public interface IOILinkByteBuffer
    {
        Byte[] Buffer { get; set; }

        int Limit { get; set; }

        int Position { get; set; }

        int Remaining { get; }

        int Size { get; }

        int CopyToBuffer(MemoryMappedViewStream mmvs, int nCount);

        int FillBuffer(MemoryMappedViewStream rdr, int Offset, int nCount);

        int FillBuffer(StreamReader rdr, int nCount);

        Byte GetByte();

        int GetInt();

        bool hasRemaining();

        void PutByte(Byte b);

        void PutInt(int n);

        void WriteBuffer(StreamWriter wrtr);

        void WriteRemainingBytes(MemoryMappedViewStream mmvs);

        void WriteRemainingBytes(StreamWriter wrtr);
    }

}
