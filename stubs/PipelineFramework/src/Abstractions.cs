// Stand-in for PipelineFramework.Abstractions (not served): the component, pipeline, resolver and
// status-receiver contracts the transfer SDK uses.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PipelineFramework.Abstractions
{
    public interface IPipelineComponent
    {
        string Name { get; }

        void Initialize(IDictionary<string, string> settings);
    }

    public interface IAsyncPipelineComponent<TPayload> : IPipelineComponent
    {
        Task<TPayload> ExecuteAsync(TPayload payload, CancellationToken cancellationToken);
    }

    public interface IAsyncPipeline<TPayload> : IDisposable
    {
        string Name { get; }

        Task<TPayload> ExecuteAsync(TPayload payload);

        Task<TPayload> ExecuteAsync(TPayload payload, CancellationToken cancellationToken);
    }

    public interface IPipelineComponentResolver
    {
        T GetInstance<T>(string name) where T : class, IPipelineComponent;
    }

    public interface IAsyncPipelineComponentExecutionStatusReceiver
    {
        Task ReceiveExecutionStartingAsync(PipelineComponentExecutionStartingInfo executionInfo);

        Task ReceiveExecutionCompletedAsync(PipelineComponentExecutionCompletedInfo executionInfo);
    }
}

namespace PipelineFramework.Abstractions.Builder
{
    public interface IAdditionalPipelineComponentHolder<TPipeline, TComponent, TPayload>
    {
        IPipelineComponentResolverHolder<TPipeline, TPayload> WithComponentResolver(IPipelineComponentResolver resolver);
    }

    public interface IInitialPipelineComponentHolder<TPipeline, TComponent, TPayload> : IAdditionalPipelineComponentHolder<TPipeline, TComponent, TPayload>
    {
        IInitialPipelineComponentHolder<TPipeline, TComponent, TPayload> WithComponent(Type componentType);
    }

    public interface IPipelineComponentResolverHolder<TPipeline, TPayload>
    {
        IPipelineBuilder<TPipeline> WithSettings(IDictionary<string, IDictionary<string, string>> settings);
    }

    public interface IPipelineBuilder<TPipeline>
    {
        TPipeline Build();
    }
}
