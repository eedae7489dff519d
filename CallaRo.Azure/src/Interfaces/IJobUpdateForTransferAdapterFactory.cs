using CallaRo.Azure.Pipelines;

namespace CallaRo.Azure.Interfaces
{
    /// <summary>
    /// The job update for transfer adapter factory.
    /// </summary>
    internal interface IJobUpdateForTransferAdapterFactory
    {
        /// <summary>
        /// Makes an adapter for the transfer path from the pipeline payload.
        /// </summary>
        IJobUpdateAdapter Create(PipelinePayload payload);
    }
}
