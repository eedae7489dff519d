using DiscoveryPortal.Common;

using System;
using System.IO.Compression;
using System.Threading.Tasks;

namespace DiscoveryPortal.DalveVan.Upload.Compression
{
    /// <summary>
    /// The built-in ZipArchive in .NET 4.8 is ostensibly single-threaded and has no safeguards to prevent synchronization failures, so here we are...
    /// 
    /// https://github.com/microsoft/dotnet-framework-early-access/blob/18a45b6660ac3801a58c751a2f2080431651a60f/net/System.IO/Compression/ZipArchiveEntry.cs#L1030
    /// </summary>
    internal static class ZipArchiveExtensions
    {
        public static async Task CreateEntryFromFileAsync(
            this ZipArchive destination,
            string sourceFileName,
            string entryName,
            CompressionLevel? compressionLevel)
        {
            if (destination == null)
                throw new ArgumentNullException(nameof(destination));
            if (sourceFileName == null)
                throw new ArgumentNullException(nameof(sourceFileName));
            if (entryName == null)
                throw new ArgumentNullException(nameof(entryName));

            // Open the file stream.
            using var sr = FileUtils.OpenRead(sourceFileName);

            // Create the ZIP entry and open its stream.
            var entry = compressionLevel.HasValue
                ? destination.CreateEntry(entryName, compressionLevel.Value)
                : destination.CreateEntry(entryName);

            var writeTime = new FilePath(sourceFileName).GetLastWriteTime();
            // Zip timestamps cannot represent years before 1980, and future years are treated as
            // invalid; both fall back to 1 January 1980.
            if (writeTime.Year < 1980 || writeTime.Year > DateTime.Today.Year)
            {
                writeTime = new DateTime(1980, 1, 1);
            }

            entry.LastWriteTime = writeTime;

            // The entry stream must be disposed before another entry is created, since a
            // create-mode ZipArchive allows one open entry at a time.
            using var ds = entry.Open();

            // Copy contents to the ZIP entry stream.
            await sr.CopyToAsync(ds);
        }
    }
}
