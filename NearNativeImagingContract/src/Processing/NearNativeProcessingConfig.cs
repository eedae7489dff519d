/*
 * Init-only implementation of the run settings, filled through an object initializer. AgentUid and
 * ImageFilesRootPath are marked null! and stay null if not set; BatchSize, MaxAttempts and
 * ImagingSessionId default to 0, the token to CancellationToken.None, and every callback to null,
 * so code invoking a hook has to check for null first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NearNativeImagingContract.DataObjects;

namespace NearNativeImagingContract.Processing;

public class NearNativeProcessingConfig : INearNativeProcessingConfig
{
    public string AgentUid { get; init; } = null!;

    public int BatchSize { get; init; }

    public CancellationToken CancellationToken { get; init; }

    public string ImageFilesRootPath { get; init; } = null!;

    public Action<IReadOnlyCollection<IImagingItem>>? ImagingBatchCompleted { get; init; }

    public Action<IImagingItem>? ImagingItemCompleted { get; init; }

    public Action<INewImagingItem>? ImagingItemStarted { get; init; }

    public int ImagingSessionId { get; init; }

    public int MaxAttempts { get; init; }

    public Action<IReadOnlyCollection<IImagingItem>>? ResizingBatchCompleted { get; init; }

    public Action<IImagingItem>? ResizingItemCompleted { get; init; }

    public Action<INewImagingItem>? ResizingItemStarted { get; init; }
}
