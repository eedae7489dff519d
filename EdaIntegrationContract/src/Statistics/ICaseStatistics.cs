/*
 * Adds case-wide totals to the common statistics: excluded items as pairs of an int count and a
 * long size, plus counts of import sets, sources, extracted files, exports and OCR.
 */
namespace EdaIntegrationContract.Statistics
{
    public interface ICaseStatistics : IStatisticsCommon
    {
        int ExcludedDupe { get; }
        long ExcludedDupeSize { get; }
        int ExcludedFtm { get; }
        long ExcludedFtmSize { get; }
        int ExcludedNist { get; }
        long ExcludedNistSize { get; }
        int ExportedToIxvaro { get; }
        int ExtractedFiles { get; }
        int FilesToOcr { get; }
        int NumImportSets { get; }
        int NumSources { get; }
        int FilesWithOcr { get; }
    }
}
