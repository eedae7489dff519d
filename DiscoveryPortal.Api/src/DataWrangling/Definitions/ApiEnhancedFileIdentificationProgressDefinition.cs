/*
 * Maps a domain enhanced file identification progress definition into a flat API record through
 * Create, which copies the counters, throughput, timing, completion flags and status across and
 * turns the identifier into its string form, so callers get a snapshot of job progress.
 */
using System;

using DiscoveryPortal.Domain.DataWrangling.Definitions;
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Api.DataWrangling.Definitions;

public sealed record ApiEnhancedFileIdentificationProgressDefinition
{
    public int                  FilesIdentified                    { get; init; }
    public double               FilesIdentifiedThroughput          { get; init; }
    public string               Id                                 { get; init; }
    /// <summary>
    /// Unlike the init-only members, this and IdentificationElapsedTime keep a setter, so both can
    /// be reassigned on an instance after Create returns.
    /// </summary>
    public bool                 IdentificationCancelled            { get; set; }
    public bool                 IdentificationComplete             { get; init; }
    public TimeSpan             IdentificationElapsedTime          { get; set; }
    public TimeSpan             IdentificationTimeRemaining        { get; init; }
    public string               IdentificationTimeRemainingString  { get; init; }
    public JobStatusEnum        Status                             { get; init; }

    /// <summary>
    /// A null jobDefinition throws on the first member read, and Id is converted with ToString so
    /// the record carries no domain identifier type.
    /// </summary>
    public static ApiEnhancedFileIdentificationProgressDefinition Create( EnhancedFileIdentificationProgressDefinition jobDefinition ) =>
        new()
        {
            FilesIdentified                   = jobDefinition.FilesIdentified,
            IdentificationCancelled           = jobDefinition.IdentificationCancelled,
            IdentificationComplete            = jobDefinition.IdentificationComplete,
            IdentificationElapsedTime         = jobDefinition.IdentificationElapsedTime,
            FilesIdentifiedThroughput         = jobDefinition.FilesIdentifiedThroughput,
            IdentificationTimeRemaining       = jobDefinition.IdentificationTimeRemaining,
            IdentificationTimeRemainingString = jobDefinition.IdentificationTimeRemainingString,
            Id                                = jobDefinition.Id.ToString(),
            Status                            = jobDefinition.Status
        };
}
