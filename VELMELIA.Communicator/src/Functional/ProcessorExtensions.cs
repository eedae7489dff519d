namespace VELMELIA.Communicator.Functional
{
    public static class ProcessorExtensions
    {
        /// <summary>
        /// Adds a one-to-many processor with <see cref="WorkflowOptions.Unlimited"/>, like the
        /// one-to-one form in <see cref="Extensions"/>.
        /// </summary>
        public static IExecutor<TOutput> ProcessWith<TInput, TOutput>( this IOutputTo<TInput> outputTo, IDataProcessorMany<TInput, TOutput> processor )
        {
            return outputTo.ProcessWith<TOutput>( processor, WorkflowOptions.Unlimited );
        }
    }
}
