/*
 * Tags log events with one transfer run's identity: a new run id plus the caller's correlation id,
 * direction and object type. These values are pushed onto the ambient LogContext, where loggers
 * enriched FromLogContext (such as the ones LoggerFactory builds) read them. They are also bound
 * onto the returned logger itself.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Logging;
using Relativity.TransferApi.Core.Transfers;
using Serilog;
using Serilog.Context;
using ILogger = Serilog.ILogger;

namespace Relativity.TransferApi.Core.Logging
{
	internal class LoggerConfigurator : ILoggerConfigurator
	{
		public ILogger ConfigureForTransfer(Guid correlationId, TransferDirection transferDirection, TransferObjectType transferObjectType, ILogger logger)
		{
			// A new id is made on every call, so two runs that share one correlation id still get
			// distinct run ids.
			Guid runId = Guid.NewGuid();
			LogContext.PushProperty(name: "job.id", correlationId);
			LogContext.PushProperty(LoggerProperty.RunId, runId);
			LogContext.PushProperty(LoggerProperty.CorrelationId, correlationId);
			LogContext.PushProperty(LoggerProperty.TransferDirection, transferDirection);
			LogContext.PushProperty(LoggerProperty.TransferObjectType, transferObjectType);

			return logger
				.ForContext(LoggerProperty.TransferDirection, transferDirection)
				.ForContext(LoggerProperty.TransferObjectType, transferObjectType)
				.ForContext(LoggerProperty.RunId, runId)
				.ForContext(LoggerProperty.CorrelationId, correlationId)
				.ForContext("job.id", correlationId)
				.ForContext(LoggerProperty.Component, Operation.TAPI);
		}
	}
}
