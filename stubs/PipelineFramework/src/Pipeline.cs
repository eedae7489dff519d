// Stand-in for PipelineFramework / PipelineFramework.Builder / PipelineFramework.Exceptions (not
// served): the builder, the ordered async runner, the execution infos and the execution exception.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PipelineFramework.Abstractions;
using PipelineFramework.Abstractions.Builder;
using PipelineFramework.Exceptions;

namespace PipelineFramework
{
    public sealed class PipelineComponentExecutionStartingInfo
    {
        public PipelineComponentExecutionStartingInfo(string pipelineComponentName, object payload, DateTime timeStamp)
        {
            PipelineComponentName = pipelineComponentName;
            Payload = payload;
            TimeStamp = timeStamp;
        }

        public string PipelineComponentName { get; }

        public object Payload { get; }

        public DateTime TimeStamp { get; }
    }

    public sealed class PipelineComponentExecutionCompletedInfo
    {
        public PipelineComponentExecutionCompletedInfo(string pipelineComponentName, object payload, DateTime timeStamp, TimeSpan executionTime, Exception exception)
        {
            PipelineComponentName = pipelineComponentName;
            Payload = payload;
            TimeStamp = timeStamp;
            ExecutionTime = executionTime;
            Exception = exception;
        }

        public string PipelineComponentName { get; }

        public object Payload { get; }

        public DateTime TimeStamp { get; }

        public TimeSpan ExecutionTime { get; }

        public Exception Exception { get; }
    }

    /// <summary>
    /// Runs its components one after another, each getting the payload the previous one returned.
    /// </summary>
    internal sealed class AsyncPipeline<TPayload> : IAsyncPipeline<TPayload>
    {
        private readonly IReadOnlyList<IAsyncPipelineComponent<TPayload>> _components;
        private readonly IAsyncPipelineComponentExecutionStatusReceiver _statusReceiver;

        public AsyncPipeline(IReadOnlyList<IAsyncPipelineComponent<TPayload>> components, IAsyncPipelineComponentExecutionStatusReceiver statusReceiver)
        {
            _components = components;
            _statusReceiver = statusReceiver;
        }

        public string Name => $"AsyncPipeline<{typeof(TPayload).Name}>";

        public Task<TPayload> ExecuteAsync(TPayload payload) => ExecuteAsync(payload, CancellationToken.None);

        public async Task<TPayload> ExecuteAsync(TPayload payload, CancellationToken cancellationToken)
        {
            foreach (IAsyncPipelineComponent<TPayload> component in _components)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (_statusReceiver != null)
                {
                    await _statusReceiver.ReceiveExecutionStartingAsync(new PipelineComponentExecutionStartingInfo(component.Name, payload, DateTime.Now)).ConfigureAwait(false);
                }

                Stopwatch stopwatch = Stopwatch.StartNew();
                Exception failure = null;
                try
                {
                    payload = await component.ExecuteAsync(payload, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    failure = e;
                }

                stopwatch.Stop();
                if (_statusReceiver != null)
                {
                    await _statusReceiver.ReceiveExecutionCompletedAsync(new PipelineComponentExecutionCompletedInfo(component.Name, payload, DateTime.Now, stopwatch.Elapsed, failure)).ConfigureAwait(false);
                }

                if (failure is OperationCanceledException)
                {
                    throw failure;
                }

                if (failure != null)
                {
                    throw new PipelineExecutionException(component, failure);
                }
            }

            return payload;
        }

        public void Dispose()
        {
            foreach (IDisposable disposable in _components.OfType<IDisposable>())
            {
                disposable.Dispose();
            }
        }
    }
}

namespace PipelineFramework.Exceptions
{
    public class PipelineExecutionException : Exception
    {
        public PipelineExecutionException(IPipelineComponent component, Exception innerException)
            : base($"Pipeline component '{component?.Name}' failed: {innerException?.Message}", innerException)
        {
            FailedComponent = component;
        }

        public IPipelineComponent FailedComponent { get; }
    }
}

namespace PipelineFramework.Builder
{
    public static class PipelineBuilder<TPayload>
    {
        public static IInitialPipelineComponentHolder<IAsyncPipeline<TPayload>, IAsyncPipelineComponent<TPayload>, TPayload> InitializeAsyncPipeline(
            IAsyncPipelineComponentExecutionStatusReceiver statusReceiver = null)
        {
            return new AsyncPipelineBuilder<TPayload>(statusReceiver);
        }
    }

    internal sealed class AsyncPipelineBuilder<TPayload> :
        IInitialPipelineComponentHolder<IAsyncPipeline<TPayload>, IAsyncPipelineComponent<TPayload>, TPayload>,
        IPipelineComponentResolverHolder<IAsyncPipeline<TPayload>, TPayload>,
        IPipelineBuilder<IAsyncPipeline<TPayload>>
    {
        private readonly IAsyncPipelineComponentExecutionStatusReceiver _statusReceiver;
        private readonly List<Type> _componentTypes = new List<Type>();
        private IPipelineComponentResolver _resolver;
        private IDictionary<string, IDictionary<string, string>> _settings;

        public AsyncPipelineBuilder(IAsyncPipelineComponentExecutionStatusReceiver statusReceiver)
        {
            _statusReceiver = statusReceiver;
        }

        public IInitialPipelineComponentHolder<IAsyncPipeline<TPayload>, IAsyncPipelineComponent<TPayload>, TPayload> WithComponent(Type componentType)
        {
            if (componentType == null)
            {
                throw new ArgumentNullException(nameof(componentType));
            }

            _componentTypes.Add(componentType);
            return this;
        }

        public IPipelineComponentResolverHolder<IAsyncPipeline<TPayload>, TPayload> WithComponentResolver(IPipelineComponentResolver resolver)
        {
            _resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
            return this;
        }

        public IPipelineBuilder<IAsyncPipeline<TPayload>> WithSettings(IDictionary<string, IDictionary<string, string>> settings)
        {
            _settings = settings;
            return this;
        }

        /// <summary>
        /// Resolves every component by its type's name, in the order added, and initializes it with
        /// the settings kept under that name.
        /// </summary>
        public IAsyncPipeline<TPayload> Build()
        {
            var components = new List<IAsyncPipelineComponent<TPayload>>();
            foreach (Type componentType in _componentTypes)
            {
                IAsyncPipelineComponent<TPayload> component = _resolver.GetInstance<IAsyncPipelineComponent<TPayload>>(componentType.Name);
                IDictionary<string, string> componentSettings = null;
                if (_settings == null || !_settings.TryGetValue(componentType.Name, out componentSettings))
                {
                    componentSettings = new Dictionary<string, string>();
                }

                component.Initialize(componentSettings);
                components.Add(component);
            }

            return new AsyncPipeline<TPayload>(components, _statusReceiver);
        }
    }
}
