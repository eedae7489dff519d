/*
 * Immutable request for creating a job, naming the source and target applications and projects,
 * the upload and the custodian.
 */
namespace DiscoveryPortal.Domain.Jobs
{
    public sealed record NewJobDefinition
    {
        public bool CanRetryErrors       { get; init; } = false;
         public int DocumentCount         { get; init; } = 0;
        public SourceApplication SourceApplication { get; init; }
        /// <summary>
        /// These strings have no initializer, so any left unset stay null.
        /// </summary>
        public string SourceProjectName  { get; init; }
        public TargetApplication TargetApplication { get; init; }
        public string TargetProjectName  { get; init; }
        public string UploadName         { get; init; }
        public string CustodianName      { get; init; }
    }
}
