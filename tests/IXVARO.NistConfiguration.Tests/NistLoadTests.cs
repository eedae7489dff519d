using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using IXVARO.NistConfiguration;
using IXVARO.NistConfiguration.NsrlLoader;
using Xunit;

namespace IXVARO.NistConfiguration.Tests
{
    /// <summary>
    /// The NSRL files of TestData: NSRLFile.txt (RDS 2 text, with a repeated hash, a blank and a
    /// short line) in a zip, in a 7z archive named .zip, and in a zip inside a UDF image
    /// (nsrl.iso.gz); a SQLite RDS (FILE table) in a zip; a zip holding both; a zip with neither.
    /// All readers extract to one shared temp file, so these tests stay in one class (run in turn).
    /// </summary>
    public class NistLoadTests
    {
        private static readonly string[] TextHashes =
        {
            "0000002D9D62AEBE1E0E9DB6C4C4C7C16A163D2C",
            "0000004DA6391F7F5D2F7FCCF36CEBDA60C6EA02",
            "000000A9E47BD385A0A3685AA12C2DB6FD727A20",
            "000000A9E47BD385A0A3685AA12C2DB6FD727A20",
        };

        // Rows: A, A, B, C, A. Only the adjacent repeat is collapsed.
        private static readonly string[] SqliteHashes =
        {
            "00000079FD7AAC9B2F9C988C50750E1F50B27EB5",
            "0000008E6B4FD9B2E1B5F6D2B8A0C6A9D1E3F5A7",
            "000000F694CB8A2C4C4C2F1A0B7D3E5F6A7B8C9D",
            "00000079FD7AAC9B2F9C988C50750E1F50B27EB5",
        };

        private static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", name);

        private static string IsoFile()
        {
            var iso = Path.Combine(Path.GetTempPath(), "nist001-" + Guid.NewGuid().ToString("N") + ".iso");
            using (var gz = new GZipStream(File.OpenRead(Data("nsrl.iso.gz")), CompressionMode.Decompress))
            using (var output = File.Create(iso))
            {
                gz.CopyTo(output);
            }
            return iso;
        }

        /// <summary>
        /// The steps NistHashLoader runs on a file before each batch goes to the store.
        /// </summary>
        private static (bool isSqlite, string[] hashes, int percent) ReadLikeTheLoader(string path)
        {
            var reader = NistFileReaderFactory.GetNistReader(path);
            Assert.True(reader.Validate(path));
            var nistFile = reader.ExtractNistFile(path);
            try
            {
                var isSqlite = reader.IsSqlLiteFile(nistFile);
                var hashes = (isSqlite ? reader.AllSha1HashesFromSqlLiteDb(nistFile) : reader.AllSha1Hashes(nistFile)).ToArray();
                return (isSqlite, hashes, reader.PercentYielded);
            }
            finally
            {
                File.Delete(nistFile);
            }
        }

        [Theory]
        [InlineData("nsrl_rds.zip", false)]
        [InlineData("nsrl_7z.zip", false)]
        [InlineData("nsrl.iso", false)]
        [InlineData("nsrl_sqlite.zip", true)]
        public void ReadsTheHashesOfEachPackaging(string file, bool sqlite)
        {
            var path = file.EndsWith(".iso") ? IsoFile() : Data(file);
            try
            {
                var result = ReadLikeTheLoader(path);

                Assert.Equal(sqlite, result.isSqlite);
                Assert.Equal(sqlite ? SqliteHashes : TextHashes, result.hashes);
                Assert.Equal(100, result.percent);
            }
            finally
            {
                if (file.EndsWith(".iso")) File.Delete(path);
            }
        }

        [Fact]
        public void PicksTheNsrlEntryAndRejectsOtherFiles()
        {
            // NSRLFile.txt is taken before a .db, wherever it lies in the archive.
            Assert.Equal(TextHashes, ReadLikeTheLoader(Data("nsrl_both.zip")).hashes);

            Assert.IsType<NistZipFileReader>(NistFileReaderFactory.GetNistReader("a.zip"));
            Assert.IsType<NistIsoFileReader>(NistFileReaderFactory.GetNistReader("a.iso"));
            Assert.Null(NistFileReaderFactory.GetNistReader("a.ZIP"));
            Assert.Null(NistFileReaderFactory.GetNistReader("a.7z"));

            var zipReader = NistFileReaderFactory.GetNistReader(Data("not_nsrl.zip"));
            Assert.Throws<InvalidNsrlFileException>(() => zipReader.Validate(Data("not_nsrl.zip")));
            Assert.Throws<InvalidNsrlFileException>(() => zipReader.ExtractNistFile(Data("not_nsrl.zip")));
            Assert.False(zipReader.Validate(Data("missing.zip")));
            Assert.Throws<FileNotFoundException>(() => zipReader.ExtractNistFile(Data("missing.zip")));
            Assert.Throws<FileNotFoundException>(() => NistFileReaderFactory.GetNistReader("missing.iso").Validate(Data("missing.iso")));
            Assert.False(zipReader.IsSqlLiteFile(Data("missing.db")));
        }

        [Fact]
        public async Task LoaderFailsOnAFileThatIsNoNsrlFileBeforeTouchingTheStore()
        {
            // A store without settings has no connection: any step past validation would fail on it.
            var store = new NistStore("");

            var loader = new NistHashLoader(store) { NsrlFilePath = Data("not_nsrl.zip") };
            Assert.Equal("not_nsrl.zip is pending...", loader.LoadingStatus);
            var task = loader.LoadHashesAsync(true, true);
            await Assert.ThrowsAsync<InvalidNsrlFileException>(() => task);
            Assert.True(task.IsFaulted);
            Assert.IsType<InvalidNsrlFileException>(loader.Exception);
            Assert.Equal("Error Loading File not_nsrl.zip", loader.LoadingStatus);
            Assert.Equal(0, loader.PercentComplete);
            Assert.Equal(0, loader.TotalHashesLoaded);

            // No reader for the extension: refused as an invalid NSRL file.
            var noReader = new NistHashLoader(store) { NsrlFilePath = Data("nsrl.7z") };
            var error = await Assert.ThrowsAsync<ApplicationException>(() => noReader.LoadHashesAsync(false, false));
            Assert.Equal("Invalid NSRL File: nsrl.7z", error.Message);
            Assert.Same(error, noReader.Exception);
        }

        [Fact]
        public async Task LoaderCanceledBeforeItStartsNeverRuns()
        {
            var loader = new NistHashLoader(new NistStore("")) { NsrlFilePath = Data("nsrl_rds.zip") };
            loader.Cancel();
            Assert.True(loader.IsCancellationRequested);
            Assert.Equal("Canceling - Please Wait", loader.LoadingStatus);

            var task = loader.LoadHashesAsync(true, true);
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => task);
            Assert.True(task.IsCanceled);
            Assert.Null(loader.Exception);
            Assert.Equal(0, loader.PercentComplete);
        }

        [Fact]
        public void StoreWithoutConnectionSettingsReportsNothingLoaded()
        {
            var store = new NistStore("");

            Assert.False(store.TestDbConnection());
            Assert.False(store.GetIsNistConfigured());
            Assert.Equal(0, store.GetTotalHashesLoaded());
            Assert.Null(store.GetNistLastLoadedDate());
            Assert.Equal(string.Empty, store.GetNistLastLoadedFileName());

            var loader = new NistHashLoader(store);
            Assert.False(loader.GetIsNistConfigured());
            Assert.Equal(0, loader.GetTotalHashesLoaded());
        }
    }
}
