/*
 * Gives random access to a file's bytes by position, holding the content as byte arrays of a fixed
 * chunk size keyed by chunk index. One constructor reads the whole file into chunks up front. The
 * other records only the path and length, and CopyBytes and GetByte call LoadBytes to read each
 * missing chunk from disk on first use, after which it stays cached. A position maps to its chunk
 * by integer division by the chunk size and to an offset within it by the remainder. Every chunk
 * but the last holds exactly the chunk size.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IXVARO.PstMsgProcessor;

public class Buffer
{
    private const long DefaultChunkSize = 0x7fffffc0L;
    /// <summary>
    /// Maps a chunk index to its bytes; entries are only ever added, so memory grows toward the
    /// whole file as positions are touched.
    /// </summary>
    private readonly Dictionary<int, byte[]> _chunkList;
    private readonly long _chunkSize;
    /// <summary>
    /// Set only by the lazy constructor; LoadBytes reopens this path for every chunk it loads.
    /// </summary>
    private readonly string _filePath;

    public Buffer(string filePath)
    {
        _chunkSize = DefaultChunkSize;

        using (var stream = File.OpenRead(filePath))
        {
            var currentPosition = 0L;
            var remainingBytes = stream.Length;

            Size = remainingBytes;

            _chunkList = new Dictionary<int, byte[]>();

            var index = 0;

            // Each pass reads one chunk starting at currentPosition, and the final chunk gets only
            // what remains; a file of 0x80000000 bytes gives one full chunk and one of 64 bytes.
            while (remainingBytes > 0)
                try
                {
                    var bytesToRead = (int)Math.Min(_chunkSize, remainingBytes);
                    var bytes = new byte[bytesToRead];

                    stream.Seek(currentPosition, SeekOrigin.Begin);
                    var totalRead = 0;
                    // Stream.Read may return fewer bytes than asked, so reading repeats until the
                    // chunk is full; a zero return means the file ended early and raises
                    // EndOfStreamException.
                    while (totalRead < bytesToRead)
                    {
                        var read = stream.Read(bytes, totalRead, bytesToRead - totalRead);
                        if (read == 0) throw new EndOfStreamException();
                        totalRead += read;
                    }

                    _chunkList.Add(index, bytes);

                    remainingBytes -= bytesToRead;
                    currentPosition += bytesToRead;
                    index++;
                }
                catch
                {
                    stream.Close();
                    throw;
                }
        }
    }

    /// <summary>
    /// Reads no content here: only the length comes from the file system, and chunks of chunkSize
    /// bytes are loaded later on demand.
    /// </summary>
    public Buffer(string filePath, long chunkSize)
    {
        _filePath = filePath;
        _chunkSize = chunkSize;
        _chunkList = new Dictionary<int, byte[]>();

        var fileInfo = new FileInfo(filePath);

        Size = fileInfo.Length;
    }

    public long Size { get; }

    public byte[] CopyBytes(long position, int length)
    {
        // position may equal Size so that a zero-length copy at the very end passes; length must
        // fit within the bytes left after position.
        if (position < 0 || position > Size) throw new ArgumentOutOfRangeException(nameof(position));
        if (length < 0 || length > Size - position) throw new ArgumentOutOfRangeException(nameof(length));

        var result = new byte[length];

        // With chunk size 10, position 25 falls in chunk 2 at offset 5.
        var initialBlockNumber = (int)(position / _chunkSize);
        var initialPositionOffSet = (int)(position - initialBlockNumber * _chunkSize);

        if (!_chunkList.ContainsKey(initialBlockNumber)) LoadBytes(initialBlockNumber);

        // Fast path when the whole range lies inside the first chunk.
        if (initialPositionOffSet + length <= _chunkList[initialBlockNumber].Length)
        {
            Array.Copy(_chunkList[initialBlockNumber], initialPositionOffSet, result, 0, length);

            return result;
        }

        // we might have cross the chunk boundaries
        if (!_chunkList.ContainsKey(initialBlockNumber + 1)) LoadBytes(initialBlockNumber + 1);

        // Following chunks are read as needed, so a range can cross any number of chunk boundaries. With chunk
        // size 10, position 8 and length 5, the offset is 8, two bytes come from chunk 0 and three
        // from chunk 1.
        var bytesFirstPart = _chunkList[initialBlockNumber].Length - initialPositionOffSet;
        var bytesLastPart = length - bytesFirstPart;

        Array.Copy(_chunkList[initialBlockNumber], initialPositionOffSet, result, 0, bytesFirstPart);
        var copied = bytesFirstPart;
        for (var block = initialBlockNumber + 1; copied < length; block++)
        {
            if (!_chunkList.ContainsKey(block)) LoadBytes(block);
            // Each following chunk contributes either all its bytes or only what is still missing,
            // whichever is smaller.
            var part = Math.Min(_chunkList[block].Length, Math.Min(bytesLastPart, length - copied));
            Array.Copy(_chunkList[block], 0, result, copied, part);
            copied += part;
        }

        return result;
    }

    /// <summary>
    /// These overloads only convert their arguments and leave all range checks to the long/int
    /// version.
    /// </summary>
    public byte[] CopyBytes(ulong position, uint length)
    {
        return CopyBytes((long)position, (int)length);
    }

    public byte[] CopyBytes(ulong position, int length)
    {
        return CopyBytes((long)position, length);
    }

    public byte GetByte(long position)
    {
        if (position < 0 || position >= Size) throw new ArgumentOutOfRangeException(nameof(position));

        // Uses the same chunk and offset mapping as CopyBytes.
        var blockOfPosition = (int)(position / _chunkSize);
        var positionInBlock = (int)(position - blockOfPosition * _chunkSize);

        if (!_chunkList.ContainsKey(blockOfPosition)) LoadBytes(blockOfPosition);

        return _chunkList[blockOfPosition][positionInBlock];
    }

    public byte GetByte(ulong position)
    {
        return GetByte((long)position);
    }

    private void LoadBytes(int index)
    {
        // The product is computed as long because _chunkSize is long; with Size 25 and chunk size
        // 10, index 2 starts at 20 and reads 5 bytes.
        var position = index * _chunkSize;
        var bytesToRead = (int)Math.Min(_chunkSize, Size - position);

        using (var stream = File.OpenRead(_filePath))
        {
            try
            {
                var bytes = new byte[bytesToRead];

                stream.Seek(position, SeekOrigin.Begin);
                var totalRead = 0;
                while (totalRead < bytesToRead)
                {
                    var read = stream.Read(bytes, totalRead, bytesToRead - totalRead);
                    if (read == 0) throw new EndOfStreamException();
                    totalRead += read;
                }

                // Dictionary.Add throws on an existing key, so callers check ContainsKey before
                // calling this.
                _chunkList.Add(index, bytes);

                return;
            }
            catch
            {
                stream.Close();
                throw;
            }
        }
    }
}
