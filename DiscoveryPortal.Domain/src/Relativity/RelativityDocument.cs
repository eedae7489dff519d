/*
 * Holds metadata for one Relativity document: artifact and identity values, native file name,
 * extension and size, source path, time zone and a password-protection flag.
 */
using System;

namespace DiscoveryPortal.Domain.Relativity
{
    public class RelativityDocument
    {
        public string ArtifactId { get; set; }

        public string FileExtension { get; set; }

        public string FileName { get; set; }

        public string IdentityField { get; set; }

        public bool IsPasswordProtected { get; set; }

        public long NativeFileSize { get; set; }

        public string SourcePath { get; set; }

        public string TimeZone { get; set; }

    }
}
