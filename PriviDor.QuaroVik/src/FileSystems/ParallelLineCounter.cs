/*
 * Counts the '\n' bytes in a file by memory-mapping it and scanning fixed-size chunks in parallel.
 * The constructor only stores the settings. CountLinesAsync runs the whole job as one thread-pool
 * task and returns -1 when the file is missing and 0 when it is empty. Otherwise it returns the
 * sum of the per-chunk counts, which it also stores in totalLineCount.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using PriviDor.QuaroVik.ExtensionLibrary;

using VELMELIA.Logging;

namespace PriviDor.QuaroVik.FileSystems;

public class ParallelLineCounter
{
    internal readonly int ChunkSize;
    internal readonly string FilePath;
    internal readonly int MaxDegreeOfParallelism;
    internal int totalLineCount;

    internal readonly int YieldAfterLines;

    public ParallelLineCounter(string filePath, int yieldAfterLines, int chunkSize, int maxDegreeOfParallelism)
    {
        MaxDegreeOfParallelism = maxDegreeOfParallelism;
        ChunkSize = chunkSize;
        FilePath = filePath;
        YieldAfterLines = yieldAfterLines;
        totalLineCount = 0;
    }

    public async Task<int> CountLinesAsync(CancellationToken processCancel)
    {
        // Passing processCancel to Task.Run means a token that is already cancelled cancels the
        // task before the body runs.
        return await Task.Run(() =>
        {
            if (!File.Exists(FilePath))
            {
                Log.Error($"File doesn't exist: {FilePath}");
                return -1;
            }

            try
            {
                var fileInfo = new FileInfo(FilePath);
                // With ChunkSize 1,048,576 and a 2,500,000-byte file, Ceiling(2.38) gives 3
                // chunks, and the last one covers the remaining 402,848 bytes.
                var totalChunks = (int)Math.Ceiling((double)fileInfo.Length / ChunkSize);

                // Chunk bodies add to this bag concurrently; order is irrelevant because the
                // counts are only summed.
                var lineCounts = new ConcurrentBag<int>();

                // With an empty file no chunks run, and mapping a zero-length file can throw,
                // so an empty file returns 0 before any mapping.
                if (fileInfo.Length == 0)
                {
                    totalLineCount = 0;
                    return totalLineCount;
                }

                using var mmf = MemoryMappedFile.CreateFromFile(FilePath, FileMode.Open);

                Parallel.For(0, totalChunks,
                    new ParallelOptions { MaxDegreeOfParallelism = this.MaxDegreeOfParallelism },
                    i =>
                    {
                        // Multiplying by a long keeps large offsets from overflowing int: chunk
                        // 3000 of 1 MiB starts at 3,145,728,000, past int.MaxValue.
                        var offset = i * (long)ChunkSize;
                        var remainingSize = fileInfo.Length - offset;
                        if (remainingSize < 0)
                        {
                            Console.WriteLine($"Skipping chunk {i} due to negative remaining size.");
                            return;
                        }
                        // Only the last chunk can be shorter. The cast to int cannot overflow here
                        // because remainingSize is at most ChunkSize.
                        var bytesToRead = remainingSize > ChunkSize ? ChunkSize : (int)remainingSize;

                        if (offset < 0)
                        {
                            Console.WriteLine($"Skipping chunk {i} due to negative offset.");
                            return;
                        }

                        using var accessor = mmf.CreateViewAccessor(offset, bytesToRead);
                        var buffer = new byte[bytesToRead];
                        accessor.ReadArray(0, buffer, 0, bytesToRead);

                        // Counting a single byte value means chunk boundaries never split a match.
                        // "\r\n" counts once, and a final line with no trailing '\n' adds nothing.
                        var count = buffer.Count(b => b == (byte)'\n');
                        lineCounts.Add(count);

                        // occasional yield point
                        if (count % YieldAfterLines == 0)
                        {
                            Task.Delay(0, processCancel);
                            if (processCancel.IsCancellationRequested)
                            {
                                // Thrown inside Parallel.For, this surfaces wrapped in an
                                // AggregateException, which the catch below passes on.
                                throw new OperationCanceledException();
                            }
                        }

                    });

                totalLineCount = lineCounts.Sum();
                return totalLineCount;
            }
            catch (Exception ex)
            {
                ex.Exception();
                // A bare throw rethrows the original exception with its stack intact after it has
                // been handed to the Exception extension.
                throw;
            }
        }, processCancel).ConfigureAwait(false);

    }
}
