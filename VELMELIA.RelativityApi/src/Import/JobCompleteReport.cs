/*
 * Copies an Import API job report into a model whose setters are private, so its values come only
 * from FromRelJobReport.
 */
using System.Collections;
using kCura.Relativity.DataReaderClient;

namespace VELMELIA.RelativityApi.Import;
public class JobCompleteReport
{
    public DateTime EndTime { get; private set; }
    public int ErrorRowCount { get; private set; }
    public IList<RowError> ErrorRows { get; private set; }
    public Exception FatalException { get; private set; }
    public IList<FieldMapEntry> FieldMap { get; private set; }
    public long FileBytes { get; private set; }
    public long MetadataBytes { get; private set; }
    public DateTime StartTime { get; private set; }
    public int TotalRows { get; private set; }

    /// <summary>
    /// Error rows and field map entries are converted one by one into new lists through RowError
    /// and FieldMapEntry, so later changes to the source lists do not reach this report.
    /// FatalException keeps a reference to the same exception object.
    /// </summary>
    internal static JobCompleteReport FromRelJobReport(JobReport jobReport)
    {
        return new JobCompleteReport
        {
            EndTime = jobReport.EndTime,
            ErrorRowCount = jobReport.ErrorRowCount,
            ErrorRows = [.. jobReport.ErrorRows.Select(RowError.FromRelRowError)],
            FatalException = jobReport.FatalException,
            FieldMap = [.. jobReport.FieldMap.Select(FieldMapEntry.FromRelFieldMapEntry)],
            FileBytes = jobReport.FileBytes,
            MetadataBytes = jobReport.MetadataBytes,
            StartTime = jobReport.StartTime,
            TotalRows = jobReport.TotalRows
        };
    }
}
