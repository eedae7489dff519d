using CallaRo.Azure.Pipelines;

namespace CallaRo.Azure.Interfaces
{
    /// <summary>
    /// The job update for items reporter adapter factory.
    /// </summary>
    internal interface IJobUpdateForItemsReporterAdapterFactory
    {
        /// <summary>
        /// Makes an adapter for the item reporting path from the pipeline payload.
        /// </summary>
        IJobUpdateAdapter Create(PipelinePayload payload);
    }
}
