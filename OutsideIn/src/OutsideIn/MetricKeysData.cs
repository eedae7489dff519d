using System.Collections.Generic;

namespace OutsideIn
{
    /// <summary>
    /// The metric keys the wrapper itself records, and the names they are stored under in a
    /// MetricsCollector (the names the engine's own metrics messages use are added as they come).
    /// </summary>
    public static class MetricKeysData
    {
        public enum OIMetricElements
        {
            ApplicationName,
            ConversionGUID,
            ExportConversionTime,
            ExportStatusFlags,
            ExportSubdocsFailed,
            ExportSubdocsPassed,
            InputBytesRead,
            InputFileId,
            InputFileName,
            InputFileSize,
            InputFileType,
            Message,
            NumFilesCreated,
            NumPartialReads,
            NumZeroByteFilesCreated,
            OIVersion,
            OutputBytesWritten,
            OutputFileId,
            OutputHash,
            CustomMetrics,
            PageCount,
            PasswordIndex,
            ProcessAge,
            ProcessExitCode,
            ProcessMemLimit,
            ProcessPID,
            ServiceVersion,
            ThreadId
        }

        public static readonly Dictionary<OIMetricElements, string> ElementNames = BuildNames();

        private static Dictionary<OIMetricElements, string> BuildNames()
        {
            var names = new Dictionary<OIMetricElements, string>();
            foreach (OIMetricElements element in System.Enum.GetValues(typeof(OIMetricElements)))
            {
                names[element] = element.ToString();
            }
            return names;
        }
    }
}
