using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace VELMELIA.Communicator
{
    /// <summary>
    /// Runs a built pipeline: initializers in order, then the reader, then waits until the last
    /// block completes and, after it, the writer's Complete hook when there is one.
    /// </summary>
    internal class Executor : IExecutor
    {
        protected readonly IDataflowBlock final;
        private readonly IReadOnlyCollection<IRequireInitialization> initializers;
        private readonly IDataReaderReader source;
        private readonly Task? completed;

        public Executor( IDataReaderReader source, IDataflowBlock final, IReadOnlyCollection<IRequireInitialization> initializers, Task? completed = null )
        {
            this.source = source;
            this.final = final;
            this.initializers = initializers;
            this.completed = completed;
        }

        public async Task Execute()
        {

            foreach ( IRequireInitialization item in this.initializers )
            {
                // Initializers run one at a time, in the order their steps were added, and all
                // finish before any data is read.
                await item.Initialize();
            }

            // Reading must start only after every initializer has finished; otherwise steps could
            // receive items before they are set up.
            await this.source.Read();
            await this.final.Completion;
            if ( this.completed != null )
            {
                await this.completed;
            }
        }
    }
}
