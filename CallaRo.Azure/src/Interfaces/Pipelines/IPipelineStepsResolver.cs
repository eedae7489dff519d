/*
 * Extends the pipeline framework's component resolver for transfer pipelines. It exposes both the
 * step types and the step instances that act on TPayload and report TProgress. The out modifier
 * lets a resolver be used where a less specific progress type is expected.
 */
using PipelineFramework.Abstractions;
using System;
using System.Collections.Generic;

namespace CallaRo.Azure.Interfaces.Pipelines
{
    /// <summary>
    /// Provider of pipeline steps in runtime.
    /// </summary>
    internal interface IPipelineStepsResolver<TPayload, out TProgress> : IPipelineComponentResolver
    {
        IEnumerable<Type> StepsTypes { get; }

        IEnumerable<IPipelineStep<TPayload, TProgress>> Components { get; }
    }
}
