/*
 * Thread setting for a workflow step. Single sets Threads to 1, while Unlimited and default
 * instances keep the default value of -1.
 */
namespace VELMELIA.Communicator
{
    public sealed record WorkflowOptions
    {
        public static WorkflowOptions Single = new WorkflowOptions { Threads = 1 };
        public static WorkflowOptions Unlimited = new WorkflowOptions();
        
        public int Threads { get; init; } = -1;

        public static WorkflowOptions WithThreadLimit(int threadCount)
        {
            return new WorkflowOptions { Threads = threadCount };
        }
    }
}
