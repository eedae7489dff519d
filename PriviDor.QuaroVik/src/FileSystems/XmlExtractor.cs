/*
 * Finds the first byte offset of a UTF-8 encoded string in a file, at or after a given offset. It
 * memory-maps the file, reads it in chunks of ChunkSize bytes, and runs a Knuth-Morris-Pratt scan
 * over each chunk. Neighbouring chunks overlap by the pattern length minus one, so a match that
 * spans a chunk boundary is still found. The constructor is protected, so only derived types
 * create an extractor and call Search.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;
using PriviDor.QuaroVik.ExtensionLibrary;
using VELMELIA.Logging;

namespace PriviDor.QuaroVik.FileSystems;

public class XmlExtractor
{
  internal readonly ulong  ChunkSize;
  internal readonly string FilePath;

  /// <summary>
  /// Logs and throws when the file is missing, so Search can rely on the path existing when the
  /// object is built; the default chunk is 1 MiB.
  /// </summary>
  protected XmlExtractor(string filePath, ulong chunkSize = 1048576UL)
  {
    ChunkSize = chunkSize;
    FilePath  = filePath;
    
    if (!File.Exists(FilePath))
    {
      Log.Error($"File doesn't exist: {FilePath}");
      throw new FileNotFoundException("Not Found", FilePath);
    }
  }

  /// <summary>
  /// Asks for the file size again on every read of this property.
  /// </summary>
  public ulong FileSize => (ulong)FilePath.GetFileSize();

  protected ulong? Search(string searchString, CancellationToken processCancel, ulong startOffset = 0)
  {
    // Both values are cast to long below for the memory-mapped API, so larger values are rejected
    // first.
    if (FileSize > long.MaxValue)
      throw new ArgumentOutOfRangeException(nameof(FileSize),
                                            $"File is too large: {FileSize}");

    if (startOffset > long.MaxValue)
      throw new ArgumentOutOfRangeException(nameof(startOffset),
                                            $"Start offset is too large: {startOffset}");

    // Blank or whitespace-only strings give null, the same result as "not found".
    if (string.IsNullOrWhiteSpace(searchString) ||
        searchString.Length < 1)
      return null;

    var fileLength = (long)FileSize;
    var searchBytes = Encoding.UTF8.GetBytes(searchString);

    if (searchBytes.Length < 1)
      return null;

    // The failure table is built once and reused for every chunk.
    var failureFunction = ComputeFailure(searchBytes);

    if (processCancel.IsCancellationRequested)
      throw new OperationCanceledException();

    // Disposed in the finally block, on success and on every exception.
    var mmf = MemoryMappedFile.CreateFromFile(FilePath,      FileMode.Open);

    try
    {
      const int pageSize       = 4096;

      var castedOffset   = (long)startOffset;
      // The view starts on a page boundary and chunkStart begins at the remainder, so reading
      // still starts at startOffset: 10000 gives alignedOffset 8192 and chunkStart 1808.
      var startPageOffset = castedOffset % pageSize;               // remainder
      var alignedOffset  = castedOffset - startPageOffset;         // floor to page boundary
      using var view = mmf.CreateViewAccessor(alignedOffset, fileLength - alignedOffset);

      // Room for ChunkSize new bytes plus the pattern length minus one overlap bytes.
      var totalReadIn = new byte[ChunkSize + (ulong)searchBytes.Length - 1];

      for (var chunkStart = startPageOffset; chunkStart < fileLength - alignedOffset;)
      {
        var n = (int)Math.Min(totalReadIn.Length, fileLength - alignedOffset - chunkStart);
        // The final chunk shrinks the buffer so SearchBytes never scans stale bytes from an
        // earlier read.
        if (n < totalReadIn.Length)
          Array.Resize(ref totalReadIn, n);
        view.ReadArray(chunkStart, totalReadIn, 0, n);
        var pos = SearchBytes(totalReadIn, searchBytes, failureFunction);

        if (pos != -1)
          return (ulong)(alignedOffset + chunkStart) + (ulong)pos;

        if (chunkStart + n >= fileLength - alignedOffset)
          break;

        // With a 1 MiB chunk and a 5-byte pattern, n is 1048580 and the step is 1048576, so the
        // last 4 bytes are read again next time.
        chunkStart += n - searchBytes.Length + 1;

        if (processCancel.IsCancellationRequested)
          throw new OperationCanceledException();
      }
    }
    catch (OperationCanceledException)
    {
      // Cancellation passes through without being logged.
      throw;
    }
    catch (ArgumentOutOfRangeException ee)
    {
      LogEx.Exception(ee, $"Search({searchString},{startOffset})");
      throw;
    }
    catch (Exception ex)
    {
      LogEx.Exception(ex, $"Search({searchString},{startOffset})");
      throw;
    }
    finally
    {
      mmf?.Dispose();
    }

    return null;
  }
  /// <summary>
  /// Entry i holds the length of the longest proper prefix of pattern[0..i] that is also its
  /// suffix; "ABAB" gives [0,0,1,2].
  /// </summary>
  private static int[] ComputeFailure(byte[] pattern)
  {
    var failure = new int[pattern.Length];
    var j       = 0;

    for (var i = 1; i < pattern.Length;)
      if (pattern[j] == pattern[i])
        failure[i++] = ++j;
      else if (j > 0)
        j = failure[j - 1];
      else
        failure[i++] = 0;

    return failure;
  }

  /// <summary>
  /// Returns the start index of the first match in text, or -1. On a mismatch, j falls back through
  /// the failure table without moving i, so no byte of text is compared twice after a partial
  /// match.
  /// </summary>
  private static int SearchBytes(byte[] text, byte[] pattern, int[] failure)
  {
    var i = 0;
    var j = 0;

    for (; i < text.Length;)
      if (pattern[j] == text[i])
      {
        if (j == pattern.Length - 1)
          return i - pattern.Length + 1;

        i++;
        j++;
      }
      else if (j > 0)
      {
        j = failure[j - 1];
      }
      else
      {
        i++;
      }

    return -1;
  }
}
