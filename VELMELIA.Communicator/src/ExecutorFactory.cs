/*
 * Declares the completion callback type and a continuation option that lets a continuation run
 * only after its antecedent task finishes successfully.
 */
using System.Threading.Tasks.Dataflow;
using System.Threading.Tasks;

namespace VELMELIA.Communicator
{
    public delegate Task ExecutionCompleteDelegate();
    
    internal static class ExecutorFactory
    {
        internal const TaskContinuationOptions CompletionContinuationOptions =
            TaskContinuationOptions.OnlyOnRanToCompletion;
    }
}
