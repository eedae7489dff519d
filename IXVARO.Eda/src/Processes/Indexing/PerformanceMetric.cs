/*
 * Times one indexing batch, covering loading, committing and total wall time, and logs a
 * fixed-width row with those figures and the throughput when the batch is committed. The total
 * timer starts at construction. The data source starts and stops the two sub-timers around its
 * load and commit steps.
 */
using System.Diagnostics;
using VELMELIA.Logging;

namespace IXVARO.Eda.Processes.Indexing;

public class PerformanceMetric
{
    public PerformanceMetric(int indexID)
    {
        IndexID = indexID;
        GetBatchSW = new Stopwatch();
        CommitBatchSW = new Stopwatch();
        TotalTimeSW = Stopwatch.StartNew();
    }

    /// <summary>
    /// Each column title is padded to 15 characters, matching the row that Commit writes.
    /// </summary>
    public static string Header =>
        "Index ID".PadLeft(15, ' ') +
        "DocCount".PadLeft(15, ' ') +
        "GetBatch".PadLeft(15, ' ') +
        "Total-Measured".PadLeft(15, ' ') +
        "CommitBatch".PadLeft(15, ' ') +
        "TotalTime".PadLeft(15, ' ') +
        "Docs/Second".PadLeft(15, ' ');

    public Stopwatch CommitBatchSW { get; private set; }
    public double CommitBatchTime => CommitBatchSW.ElapsedMilliseconds;

    public int DocsPerSecond
    {
        get
        {
            var seconds = TotalTime / 1000.0;
            // Example: 500 documents in 25,000 ms gives 20 per second; at 900 ms the raw count of
            // 500 is returned.
            if (seconds < 1.1)
                return DocumentCount;
            return System.Convert.ToInt32(DocumentCount / seconds);
        }
    }

    public int DocumentCount { get; set; }

    public Stopwatch GetBatchSW { get; private set; }

    public double GetBatchTime => GetBatchSW.ElapsedMilliseconds;

    public int IndexID { get; private set; }

    /// <summary>
    /// Time spent neither loading nor committing the batch.
    /// </summary>
    public double TotalMinusMeasured => TotalTime - CommitBatchTime - GetBatchTime;

    public double TotalTime => TotalTimeSW.ElapsedMilliseconds;

    public Stopwatch TotalTimeSW { get; private set; }

    /// <summary>
    /// The total timer is stopped before it is read; batches with no documents are not logged.
    /// </summary>
    public void Commit()
    {
        TotalTimeSW.Stop();
        if (DocumentCount > 0)
            Log.Info(
                IndexID.ToString().PadLeft(15, ' ') +
                DocumentCount.ToString().PadLeft(15, ' ') +
                GetBatchTime.ToString("N0").PadLeft(15, ' ') +
                TotalMinusMeasured.ToString("N0").PadLeft(15, ' ') +
                CommitBatchTime.ToString("N0").PadLeft(15, ' ') +
                TotalTime.ToString("N0").PadLeft(15, ' ') +
                DocsPerSecond.ToString("N0").PadLeft(15, ' '));
    }
}
