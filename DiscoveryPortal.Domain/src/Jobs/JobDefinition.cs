/*
 * Holds the state of one job as an immutable record: source and target applications and projects,
 * timing, upload and error counts, progress and status. Every property is init-only, so a changed
 * job is produced as a new instance, for example through a with-expression. Two instances compare
 * equal only when every property value matches.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using DiscoveryPortal.Common;
using VELMELIA.Logging;

namespace DiscoveryPortal.Domain.Jobs {
    public sealed record JobDefinition {
        public bool Archived {
            get;
            init;
        }

        public long BytesUploaded {
            get;
            init;
        }

        public bool CanRetryErrors {
            get;
            init;
        }

        public DateTime Created {
            get;
            init;
        }

        public int DocumentCount {
            get;
            init;
        }

        public int DocumentsUploaded {
            get;
            init;
        }

        /// <summary>
        /// Ended and Started stay null until an initializer sets them.
        /// </summary>
        public DateTime? Ended {
            get;
            init;
        }

        public int Errors {
            get;
            init;
        }

        public string? FatalExceptionMessage {
            get;
            init;
        }

        /// <summary>
        /// The null-forgiving default leaves Id null unless an initializer sets it, even though its
        /// type is non-nullable.
        /// </summary>
        public JobDefinitionId Id {
            get;
            init;
        } = null!;

        public double PercentComplete {
            get;
            init;
        }

        /// <summary>
        /// Priority is 1000 unless an initializer sets another value.
        /// </summary>
        public int Priority {
            get;
            init;
        } = 1000;

        public SourceApplication SourceApplication {
            get;
            init;
        }

        public string? SourceProject {
            get;
            init;
        }

        public string? SourceUploadName {
            get;
            init;
        }

        public DateTime? Started {
            get;
            init;
        }

        public JobStatusEnum Status {
            get;
            init;
        }

        public string? StatusMessage {
            get;
            init;
        }

        public string? SummaryLogPath {
            get;
            init;
        }

        public TargetApplication TargetApplication {
            get;
            init;
        }

        public string? TargetProject {
            get;
            init;
        }

        public long TotalSizeBytes {
            get;
            init;
        }

        public string? User {
            get;
            init;
        }
    }
}
