/*
 * Converts Import API progress snapshots and row errors into local types. JobStatus copies each
 * FullStatus value across one to one, keeping the numeric counts next to their display strings.
 * RowError holds one failed row's number, message and identifier, and JobCompleteReport builds its
 * error list from it.
 */
using System.Collections;
using System.Collections.Generic;
using kCura.Relativity.DataReaderClient;

namespace VELMELIA.RelativityApi.Import;

public class JobStatus
{
    public DateTime EndTime { get; private set; }
    public double FilesThroughput { get; private set; }
    public double MetadataThroughput { get; private set; }
    public Guid ProcessID { get; private set; }
    public DateTime StartTime { get; private set; }
    /// <summary>
    /// Assigned by reference from the source, so this is the same dictionary object, not a copy;
    /// changes made through either reference show in both.
    /// </summary>
    public IDictionary StatusSuffixEntries { get; private set; }
    public long TotalRecords { get; private set; }
    public string TotalRecordsDisplay { get; private set; }
    public long TotalRecordsProcessed { get; private set; }
    public string TotalRecordsProcessedDisplay { get; private set; }
    public long TotalRecordsProcessedWithErrors { get; private set; }
    public long TotalRecordsProcessedWithWarnings { get; private set; }

    internal static JobStatus FromRelFullStatus(FullStatus fullStatus)
    {
        return new JobStatus
        {
            EndTime = fullStatus.EndTime,
            FilesThroughput = fullStatus.FilesThroughput,
            MetadataThroughput = fullStatus.MetadataThroughput,
            ProcessID = fullStatus.ProcessID,
            StartTime = fullStatus.StartTime,
            StatusSuffixEntries = fullStatus.StatusSuffixEntries,
            TotalRecords = fullStatus.TotalRecords,
            TotalRecordsDisplay = fullStatus.TotalRecordsDisplay,
            TotalRecordsProcessed = fullStatus.TotalRecordsProcessed,
            TotalRecordsProcessedDisplay = fullStatus.TotalRecordsProcessedDisplay,
            TotalRecordsProcessedWithErrors = fullStatus.TotalRecordsProcessedWithErrors,
            TotalRecordsProcessedWithWarnings = fullStatus.TotalRecordsProcessedWithWarnings,
        };
    }
}

public class RowError
{
    /// <summary>
    /// The public constructor allows creating errors directly, and the internal setters let code in
    /// this assembly change them afterwards.
    /// </summary>
    public RowError(long rowNumber, string message, string identifier)
    {
        RowNumber = rowNumber;
        Message = message;
        Identifier = identifier;
    }

    public string Identifier { get; internal set; }
    public string Message { get; internal set; }
    public long RowNumber { get; internal set; }

    /// <summary>
    /// Reads the nested JobReport.RowError type and passes row number, message and identifier into
    /// the matching constructor arguments.
    /// </summary>
    internal static RowError FromRelRowError(JobReport.RowError rowError)
    {
        return new RowError(rowError.RowNumber, rowError.Message, rowError.Identifier);
    }
}
