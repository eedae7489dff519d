using System;

using Newtonsoft.Json;

namespace PriviDor.QuaroVik.FileSystems;

/// <summary>
/// Only members marked JsonProperty are written to or read from JSON. ParallelCores is computed and
/// never persisted.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class PerformanceOptions
{
    /// <summary>
    /// Chunk size when performing read-ahead operations. Measured in bytes.
    /// The default is 1MB.
    /// </summary>
    [JsonProperty]
    public ulong ChunkSize = 1024 * 1024;

    /// <summary>
    /// Deprecated in 7.11.260.1. The number is now calculated off of the
    /// ProcessorCount and the ParallelFactor.
    /// </summary>
    [JsonProperty]
    [Obsolete]
    public int MaxDegreeOfParallelism { get; set; } = Environment.ProcessorCount;

    /// <summary>
    /// With the defaults on an 8-core machine, this gives 8 * 0.5 = 4. A value of 1 or less is
    /// returned as is, so the result never drops below a single-core setting. For example, 3 * 0.5
    /// truncates to 1.
    /// </summary>
    [JsonIgnore]
    [Obsolete]
    public int ParallelCores => (MaxDegreeOfParallelism > 1) ? (int)((MaxDegreeOfParallelism) * ParallelFactor) : MaxDegreeOfParallelism;

    /// <summary>
    /// Deprecated in 7.11.260.1. This is no longer used in the newest version of performance options in the main UI.
    /// </summary>
    [JsonProperty]
    [Obsolete]
    public float ParallelFactor { get; set; } = 0.5f;

    /// <summary>
    /// Maximum memory consumption for multi-threaded tasks. Measured in bytes.
    /// The default is 16MB.
    /// </summary>
    [JsonProperty]
    public ulong MaxMemoryConsumption = 1024 * 1024 * 16;
}
