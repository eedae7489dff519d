// Stand-in for the dtSearch Engine .NET API, indexing side (native engine, not served by any
// registry). A plain stand-in: the engine is not present, so an IndexJob builds, compresses or
// edits no index and reports that through Errors; GetIndexInfo reports an empty index. DataSource
// is the base the caller's document feed derives from.
using System;
using System.Collections.Specialized;

namespace dtSearch.Engine
{
    [Flags]
    public enum IndexingFlags { None = 0, dtsIndexKeepExistingDocIds = 0x1 }

    public enum HyphenFlags { dtsoHyphenAsIgnore = 1, dtsoHyphenAsHyphen = 2, dtsoHyphenAsSpace = 3, dtsoHyphenAll = 4 }

    [Flags]
    public enum TextFlags
    {
        dtsoTfSkipNumericValues = 1, dtsoTfSkipXFirstAndLast = 2, dtsoTfRecognizeDates = 4,
        dtsoTfRecognizeDatesPresumeDMY = 8, dtsoTfRecognizeDatesPresumeYMD = 16, dtsoTfAutoBreakCJK = 32,
        dtsoTfAutoRecognizeDates = 64
    }

    public class IndexInfo
    {
        public uint DocCount { get; internal set; }
        public ulong WordCount { get; internal set; }
        public uint Fragmentation { get; internal set; }
        public ulong IndexSize { get; internal set; }
        public DateTime UpdatedDate { get; internal set; }
    }

    /// <summary>
    /// A document feed: the engine calls GetNextDoc until it returns false and reads the Doc*
    /// properties of each document; it reports each document's outcome back through DocId,
    /// WasDocError and DocError.
    /// </summary>
    public abstract class DataSource
    {
        public string DocName { get; set; }
        public string DocDisplayName { get; set; }
        public string DocText { get; set; }
        public byte[] DocBytes { get; set; }
        public bool HaveDocBytes { get; set; }
        public bool DocIsFile { get; set; }
        public string DocFields { get; set; }
        public int DocId { get; protected internal set; }
        public bool WasDocError { get; protected internal set; }
        public string DocError { get; protected internal set; }

        public abstract bool GetNextDoc();
        public abstract bool Rewind();
    }

    public class IndexJob : IDisposable
    {
        public string IndexPath { get; set; }
        public bool ActionCreate { get; set; }
        public bool ActionAdd { get; set; }
        public bool ActionCompress { get; set; }
        public bool ActionRemoveListed { get; set; }
        public string ToRemoveListName { get; set; }
        public IndexingFlags IndexingFlags { get; set; }
        public DataSource DataSourceToIndex { get; set; }
        public StringCollection StoredFields { get; set; }
        public StringCollection EnumerableFields { get; set; }
        public string TempFileDir { get; set; }
        public int AutoCommitIntervalMB { get; set; }
        public int MaxMemToUseMB { get; set; }
        public bool CreateAccentSensitive { get; set; }
        public bool CreateCaseSensitive { get; set; }
        public JobErrorInfo Errors { get; } = new JobErrorInfo();

        /// <summary>An index the engine cannot open reads as empty.</summary>
        public static IndexInfo GetIndexInfo(string indexPath) => new IndexInfo();

        /// <summary>Does no indexing work: the engine is not present. Returns false with the error.</summary>
        public bool Execute()
        {
            Errors.Add(ErrorCodes.EngineNotPresent, "the dtSearch engine is not present", IndexPath);
            return false;
        }

        public void Dispose() { }
    }

    public partial class Options : IDisposable
    {
        public HyphenFlags Hyphens { get; set; }
        public TextFlags TextFlags { get; set; }
        public string PrivateDir { get; set; }
        public int UnicodeFilterBlockSize { get; set; }
        public string AlphabetFile { get; set; }
        public string NoiseWordFile { get; set; }
        public string StemmingRulesFile { get; set; }
        public int MaxStoredFieldSize { get; set; }
        public int MaxWordLength { get; set; }
        public int MaxWordsToRetrieve { get; set; }

        public void Dispose() { }
    }

    /// <summary>The hit-highlighting inputs of the converter (kept; the stand-in has no hits to mark).</summary>
    public partial class FileConverter
    {
        public string InputText { get; set; }
        public string InputFields { get; set; }
        public string HtmlHead { get; set; }
        public string BeforeHit { get; set; }
        public string AfterHit { get; set; }

        /// <summary>Takes the hits of result n; the stand-in's results hold none, so there are none to mark.</summary>
        public void SetInputItem(SearchResults results, int n) { }
    }
}
