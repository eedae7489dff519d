/*
 * Convenience overloads that run an executor and then a callback, and chain a processor with
 * WorkflowOptions.Unlimited.
 */
using System.Threading.Tasks;

namespace VELMELIA.Communicator
{
    public static class Extensions
    {
        public static async Task Execute( this IExecutor executor, ExecutionCompleteDelegate? executionComplete )
        {
            await executor.Execute();
            // Skipped if Execute throws, since the exception leaves before this check.
            if ( executionComplete != null )
            {
                await executionComplete();
            }
        }

        public static IExecutor<TOutput> ProcessWith<TInput, TOutput>( this IOutputTo<TInput> outputTo, IDataProcessor<TInput, TOutput> processor )
        {
            return outputTo.ProcessWith<TOutput>( processor, WorkflowOptions.Unlimited );
        }
    }
}
