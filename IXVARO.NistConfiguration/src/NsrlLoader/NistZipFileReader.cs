/*
 * Extracts the NSRL hash source from an archive, given as a path or a stream, into the shared temp
 * file through SevenZipArchive. FindEntry picks the entry, ExtractBatch streams it out through two
 * static handlers that create and close the temp file, and the path is returned for the hash
 * enumerators. The stream overloads are also used by the ISO reader for a zip nested in the disc.
 */
using System;
using System.IO;
using System.Linq;
using IXVARO.NistConfiguration;
using IXVARO.SevenZipUtils.SevenZipLib;

namespace IXVARO.NistConfiguration.NsrlLoader
{
    public class NistZipFileReader : NistFileReader
    {
        /// <summary>
        /// Searched in this order: any entry whose name contains NSRLFile.txt wins over any entry
        /// containing .db.
        /// </summary>
        static readonly string[] NSRL_FILE_ENTRY_NAMES = new[] { "NSRLFile.txt", ".db" };

        internal NistZipFileReader()
        {
        }

        /// <summary>
        /// Extracts the NSRL file from the specified archive stream into a temporary file.
        /// </summary>
        /// <param name="inputStream">The stream of the archive that holds the NSRL file.</param>
        /// <returns>
        /// The path of the extracted temporary file.
        /// </returns>
        public static string ExtractNistFile(Stream inputStream)
        {
            // The start handler opens the temp file with CreateNew, which fails if the file
            // exists, so the old copy must be deleted first.
            ResetTempFile();

            using var archive = new SevenZipArchive();
            archive.Open(inputStream, "");
            var fileIndex    = FindEntry(archive);
            if (fileIndex < 0)
                throw new InvalidNsrlFileException(
                    "Could not locate the NSRL file within the provided archive. Did you perhaps select the wrong file?");

            archive.ExtractBatchStart    += Archive_ExtractBatchStart;
            archive.ExtractBatchComplete += Archive_ExtractBatchComplete;
            archive.ExtractBatch(new[] { Convert.ToUInt32( fileIndex ) });
            File.SetAttributes(TempFile, FileAttributes.Normal);
            return TempFile;
        }

        public static bool Validate(Stream inputStream)
        {
            using var archive = new SevenZipArchive();
            archive.Open(inputStream, "");
            var fileIndex = FindEntry(archive);
            // A missing entry throws rather than returning false, so true is the only value this
            // method returns.
            if (fileIndex < 0)
                throw new InvalidNsrlFileException(
                    "Could not locate the NSRL file within the provided archive. Did you perhaps select the wrong file?");
            return true;
        }
        
        public override string ExtractNistFile(string nsrlZipFile)
        {
            if (!File.Exists(nsrlZipFile))
            {
                throw new FileNotFoundException($"File not found at ({nsrlZipFile})");
            }

            ResetTempFile();

            using Stream inputStream = new FileStream(nsrlZipFile, FileMode.Open, FileAccess.Read);
            return ExtractNistFile(inputStream);
        }
        
        public override bool Validate(string nsrlZipFile)
        {
            // A missing path returns false; a present file without an NSRL entry throws from the
            // stream overload.
            if ( ! File.Exists(nsrlZipFile)) return false;
            using Stream inputStream = new FileStream(nsrlZipFile, FileMode.Open, FileAccess.Read);
            return Validate(inputStream);
        }

        static void Archive_ExtractBatchComplete(object sender, ExtractArgs e)
        {
            if (e.Result == OperationResult.OK)
            {
                e.OutputStream.Dispose();
                return;
            }

            // Any result other than OK throws with a fixed message.
            throw new Exception($"Extraction failed. Reason: {"Unable to parse NSRLFile file"}");
        }

        static void Archive_ExtractBatchStart(object sender, ExtractArgs e)
        {
            e.OutputStream = new FileStream(TempFile, FileMode.CreateNew);
        }

        static int FindEntry(SevenZipArchive archive)
        {
            var entries = archive.Entries;

            var indexes = archive.Entries .Where(e => ! e.IsDirectory).Select(e => e.Index).OrderBy( e => e ).ToArray();
            foreach (var match in NSRL_FILE_ENTRY_NAMES)
            {
                foreach (var index in indexes)
                {
                    // Example: entries 0 RDS.db and 3 NSRLFile.txt return 3, because every index
                    // is tried against the first name before the second; among several matches for
                    // one name the lowest index wins.
                    if (entries[ index ].FileName.Contains(match)) return index;
                }
            }
            return -1;
        }

        static void ResetTempFile()
        {
            if (File.Exists(TempFile))
            {
                File.Delete(TempFile);
            }
            if (!Directory.Exists(TempDir))
            {
                Directory.CreateDirectory(TempDir);
            }
        }
    }
}
