/*
 * An asynchronous pipeline over a payload that also exposes observable streams for subscribers.
 * These are the step progress streams, the job item record streams and the job statistics record
 * streams.
 */
using PipelineFramework.Abstractions;
using CallaRo.Core.Transfer.ProgressReporting;
using System;
using System.Collections.Generic;

namespace CallaRo.Azure.Interfaces.Pipelines
{
    internal interface ITransferJobPipeline<TPayload, out TProgress> : IAsyncPipeline<TPayload>
    {
        IEnumerable<IObservable<TProgress>> StepObservables { get; }

        IEnumerable<IObservable<JobItemDto>> ObservableItems { get; }

        IEnumerable<IObservable<JobStatisticsDto>> ObservableStatistics { get; }
    }
}
