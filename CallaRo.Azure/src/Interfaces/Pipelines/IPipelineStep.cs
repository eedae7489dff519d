using System;
using PipelineFramework.Abstractions;

namespace CallaRo.Azure.Interfaces.Pipelines
{
    /// <summary>
    /// A pipeline step: an async pipeline component that publishes its progress to observers.
    /// </summary>
    internal interface IPipelineStep<TPayload, out TProgress> : IAsyncPipelineComponent<TPayload>, IObservable<TProgress>, IDisposable
    {
    }
}
