/*
 * Builds the Serilog logger used for transfers and writes its events to whichever of two optional
 * targets was supplied. Events at Information level or above are enriched with log-context
 * properties, client and Relativity context, environment and machine names, demystified stack
 * traces and exception details.
 */
using System.Collections.Generic;
using System.Linq;
using Relativity.TransferApi.Core.Logging.Enrichment;
using Relativity.TransferApi.Core.Logging.Transfer;
using Relativity.TransferApi.Interfaces.Dto;
using Serilog;
using Serilog.Events;
using Serilog.Exceptions;
using Serilog.Exceptions.Core;
using Serilog.Exceptions.Destructurers;
using Serilog.Exceptions.Filters;
using TransferLogger = Relativity.TransferApi.Core.Interfaces.Logging.ILogger;

namespace Relativity.TransferApi.Core.Logging
{
	internal sealed class LoggerFactory
	{
		private readonly string _clientName;
		private readonly RelativityContext _relativityContext;
		private readonly ILogger _serilog;
		private readonly TransferLogger _transferLogger;
		/// <summary>
		/// Property names to drop from destructured exception details in Create, so a request
		/// message carried by an exception is not written out.
		/// </summary>
		private readonly IEnumerable<string> _propertiesContainingPii = new [] { "RequestMessage" };

		public LoggerFactory(ILogger serilog, TransferLogger transferLogger, RelativityContext relativityContext, string clientName)
		{
			_serilog = serilog;
			_transferLogger = transferLogger;
			_relativityContext = relativityContext;
			_clientName = clientName;
		}

		public ILogger Create()
		{
			var configurationBuilder =
				new DestructuringOptionsBuilder()
					// The plain ExceptionDestructurer lists the event-log exception types, which Mono's
					// System.Core lacks; exceptions it would take are destructured by reflection instead.
					.WithDestructurers(DestructuringOptionsBuilder.DefaultDestructurers.Where(x => x.GetType() != typeof(ExceptionDestructurer)))
					.WithFilter(
						new CompositeExceptionPropertyFilter(_propertiesContainingPii.Select(
							x => new IgnorePropertyByNameExceptionFilter(x)).ToArray()));
			LoggerConfiguration logger =
				new LoggerConfiguration()
					.MinimumLevel
					.Is(LogEventLevel.Information)
					.Enrich
					.FromLogContext()
					.Enrich
					.WithGarmeVexAttributes(_clientName)
					.Enrich
					.WithRelativityContext(_relativityContext)
					.Enrich
					.WithDemystifiedStackTraces()
					.Enrich
					.WithEnvironmentName()
					.Enrich
					.WithMachineName()
					.Enrich
					.WithExceptionDetails(configurationBuilder);

			// If neither target is supplied, the logger has no sink and every event is dropped.
			if (_transferLogger != null)
			{
				// Adapts events to the TransferApi ILogger interface.
				logger = logger.WriteTo.Sink(new TransferLoggerSink(_transferLogger));
			}

			if (_serilog != null)
			{
				// The supplied Serilog logger only receives events that pass this logger's
				// Information minimum, and it then applies its own filtering as well.
				logger = logger.WriteTo.Logger(_serilog);
			}

			return logger.CreateLogger();
		}
	}
}
