/*
 * Plain data holder for one exported document: its saved file path and extension, identifier
 * value, time zone, password flag and native file size.
 */
using System;

namespace VELMELIA.RelativityApi.Common
{
    public class Document
    {
        public string FileName { get; set; }
        public string SourcePath { get; set; }

        public string FileExtension { get; set; }

        public string ArtifactId { get; set; }
        public string IdentityField { get; set; }
        public string TimeZone { get; set; }
        public bool IsPasswordProtected { get; set; }
        public long NativeFileSize { get; set; }
    }
}
