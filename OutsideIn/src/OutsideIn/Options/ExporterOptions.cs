using System;
using System.Collections.Generic;
using OutsideIn.Common.Interface;

namespace OutsideIn.Options
{
    /// <summary>
    /// Exporter-level settings carried with a source file (timeouts, ids, passwords, metrics
    /// switches). They are written out under "exporter" by OptionsCache's JSON methods.
    /// </summary>
    public class ExporterOptions
    {
        public int ExportTimeout { get; set; }

        public int IdentifyTimeout { get; set; }

        public int PulseTimeout { get; set; }

        public bool CreateMetricFiles { get; set; }

        public bool CreatePasswordFile { get; set; }

        public bool LimitOutput { get; set; }

        public bool GenerateOutputHashMetric { get; set; }

        public IFileFormat SourceFormat { get; set; }

        public String ConversionId { get; set; }

        public String ApplicationName { get; set; }

        /// <summary>
        /// Processes are reset after this many documents.
        /// </summary>
        public int MaxOILinkAge { get; set; } = SourceFileInfo.OILINK_DEFAULT_RESET_THRESHOLD;

        public List<String> Passwords { get; set; }

        public List<String> AllowedUrls { get; set; }

        public Dictionary<String, String> KVPairslist { get; set; }

        public Dictionary<String, bool> Toggles { get; set; }
    }
}
