/*
 * Receives pipeline step start and completion notifications and turns them into structured Serilog
 * entries. Each entry carries the step name, the event time converted to UTC, and the payload when
 * it is a PipelinePayload. Completion also records the elapsed time and, when the step failed,
 * adds a separate error entry with the exception. Both handlers work synchronously and return an
 * already completed task.
 */
using System.Diagnostics.CodeAnalysis;
using Serilog;
using System.Threading.Tasks;
using PipelineFramework.Abstractions;
using PipelineFramework;
using CallaRo.Azure.Utility.Extensions;
using CallaRo.Core.Logging;

namespace CallaRo.Azure.Pipelines.Common
{
    [ExcludeFromCodeCoverage]
    internal sealed class StepExecutionStatusReceiver : IAsyncPipelineComponentExecutionStatusReceiver
    {
        private readonly ILogger _logger;

        public StepExecutionStatusReceiver(ILogger logger)
        {
            _logger = logger;
        }

        public Task ReceiveExecutionStartingAsync(PipelineComponentExecutionStartingInfo executionInfo)
        {
            // The payload is cast with as, so a payload of any other type reaches WithPayload as
            // null.
            _logger
                .ForContext(LoggerProperty.StepStart, executionInfo.TimeStamp.ToUniversalTime())
                .ForContext(LoggerProperty.StepName, executionInfo.PipelineComponentName)
                .WithPayload(executionInfo.Payload as PipelinePayload)
                .Information("Step '{Step}' has started.", executionInfo.PipelineComponentName);

            return Task.CompletedTask;
        }

        public Task ReceiveExecutionCompletedAsync(PipelineComponentExecutionCompletedInfo executionInfo)
        {
            _logger
                .ForContext(LoggerProperty.StepEnd, executionInfo.TimeStamp.ToUniversalTime())
                .ForContext(LoggerProperty.StepElapsed, executionInfo.ExecutionTime)
                .ForContext(LoggerProperty.StepName, executionInfo.PipelineComponentName)
                .WithPayload(executionInfo.Payload as PipelinePayload)
                .Information("Step '{Step}' has finished.", executionInfo.PipelineComponentName);

            // The finished entry is written even for a failed step, and it comes before the error
            // entry.
            LogErrorIfOccurred(executionInfo);

            return Task.CompletedTask;
        }

        private void LogErrorIfOccurred(PipelineComponentExecutionCompletedInfo executionInfo)
        {
            // A step that completed without an exception logs nothing more.
            if (executionInfo.Exception == null)
            {
                return;
            }

            _logger
                .ForContext(LoggerProperty.StepName, executionInfo.PipelineComponentName)
                .Error(executionInfo.Exception, "Step {Step} threw an exception", executionInfo.PipelineComponentName);
        }
    }
}
