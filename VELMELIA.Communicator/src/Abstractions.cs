/*
 * Contracts for a data pipeline: readers stream items, processors turn one input into one output
 * or into an async stream of outputs, and writers consume items. IOutputTo chains the steps. Each
 * ProcessWith returns an executor typed to that processor's output, so another step can be
 * attached after it. WriteTo returns a plain IExecutor with no output, so it ends the chain.
 * Execute runs the assembled chain.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace VELMELIA.Communicator
{
    public interface IDataReader<TOutput>
    {
        IAsyncEnumerable<TOutput> ReadAll();
    }

    internal interface IDataReaderReader
    {
        ValueTask Read();
        void Fault(Exception ex);
    }

    /// <summary>
    /// A source document carries the identifier of its matching target document.
    /// </summary>
    public interface ISourceDocument : IDocument
    {
        IDocumentIdentifier TargetIdentifier { get; }
    }

    /// <summary>
    /// A target document carries the identifier of the source document it was produced from.
    /// </summary>
    public interface ITargetDocument : IDocument
    {
        IDocumentIdentifier SourceIdentifier { get; }
    }

    public interface IDocument
    {
        object this[FieldId fieldId] { get; }
        IEnumerable<FieldDefinition> Fields { get; }
        IDocumentIdentifier Identifier { get; }
    }

    public interface IDataProcessor<in TInput, TOutput>
    {
        Task<TOutput> Process(TInput input);
    }

    public interface IDataProcessorMany<in TInput, TOutput>
    {
        IAsyncEnumerable<TOutput> Process(TInput input);
    }

    public interface IDataWriter<TInput>
    {
        Task Write(TInput input);
    }

    public interface IExecutor
    {
        Task Execute();
    }

    public interface IExecutor<T> : IExecutor, IOutputTo<T>
    {
        /// <summary>
        /// CompleteWith returns an executor of the same type, so the completion callback can be set
        /// in the middle of a fluent chain.
        /// </summary>
        IExecutor<T> CompleteWith(ExecutionCompleteDelegate executionComplete);
    }

    public interface IOutputTo<TInput>
    {
        IExecutor<TOutput> ProcessWith<TOutput>(IDataProcessor<TInput,TOutput> dataProcessor, WorkflowOptions options);
        IExecutor<TOutput> ProcessWith<TOutput>(IDataProcessorMany<TInput,TOutput> dataProcessor, WorkflowOptions options);
        IExecutor WriteTo(IDataWriter<TInput> destination, WorkflowOptions options);
    }

    public interface IRequireInitialization
    {
        Task Initialize();
    }

    public interface IRequireCompletion
    {
        Task Complete();
    }
}
