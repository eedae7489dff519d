/*
 * Describes one processing run for a worker: agent id, batch size, attempt limit, cancellation
 * token, target session, image root path and optional callbacks. Each pipeline has three hooks:
 * item started receives the new-item fields, item completed receives the full item, and batch
 * completed receives a read-only collection of items.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NearNativeImagingContract.DataObjects;

namespace NearNativeImagingContract.Processing
{
    public interface INearNativeProcessingConfig
    {
        string AgentUid { get; init; }

        int BatchSize { get; init; }

        CancellationToken CancellationToken { get; init; }

        string ImageFilesRootPath { get; init; }

        Action<IReadOnlyCollection<IImagingItem>>? ImagingBatchCompleted { get; init; }

        Action<IImagingItem>? ImagingItemCompleted { get; init; }

        Action<INewImagingItem>? ImagingItemStarted { get; init; }

        int ImagingSessionId { get; init; }

        int MaxAttempts { get; init; }

        Action<IReadOnlyCollection<IImagingItem>>? ResizingBatchCompleted { get; init; }

        Action<IImagingItem>? ResizingItemCompleted { get; init; }

        Action<INewImagingItem>? ResizingItemStarted { get; init; }
    }
}
