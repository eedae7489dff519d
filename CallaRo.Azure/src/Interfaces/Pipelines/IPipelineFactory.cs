/*
 * Produces a new transfer job pipeline for a payload type; TProgress is covariant.
 */
namespace CallaRo.Azure.Interfaces.Pipelines
{
    internal interface IPipelineFactory<TPayload, out TProgress>
    {
        ITransferJobPipeline<TPayload, TProgress> Create();
    }
}
