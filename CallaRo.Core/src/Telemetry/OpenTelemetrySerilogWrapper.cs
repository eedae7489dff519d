namespace CallaRo.Core.Telemetry
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using CallaRo.Core.Interfaces.Telemetry;

    using Serilog;
    using Serilog.Core;

    /// <summary>
    /// Adds extra attributes to a Serilog logger.
    /// </summary>
    internal class OpenTelemetrySerilogWrapper : IOpenTelemetrySerilogWrapper, IDisposable
    {
        private readonly Logger _logger;

        public OpenTelemetrySerilogWrapper(Logger logger)
        {
            _logger = logger;
        }


        /// <summary>
        /// Adds custom attributes to the JSON template.
        ///
        /// Serilog uses key-value pairs to add attributes to the output.
        /// We need to use a unique key the JSON template will use.
        /// The value will be metadata that contains semantic information
        /// describing the spans and events of a trace (dont forget to add any errors!)
        /// Metadata attached to a span is known as an attribute,
        /// while metadata attached to an event is known as a tag
        ///
        /// <seealso cref="https://opentelemetry.io/docs/concepts/key-attributes/#semantic-attributes"/>
        /// <seealso cref="https://opentelemetry.io/docs/concepts/key-attributes/#semantic-attributes"/>
        /// 
        /// </summary>
        /// <param name="key">The attribute key.</param>
        /// <param name="value">Value of the attribute.</param>
        public IOpenTelemetrySerilogWrapper AddAttribute(string key, object value)
        {
            // ForContext returns a new logger and leaves this one unchanged. Each call therefore
            // builds a new wrapper, and attributes build up along the chain.
            return new OpenTelemetrySerilogWrapper((Logger)_logger.ForContext(key, OpenTelemetryFormatter.Format(value), false));
        }

        /// <summary>
        /// Send a telemetry event that is captured via the logger.
        /// </summary>
        [SuppressMessage("ReSharper", "TemplateIsNotCompileTimeConstantProblem")]
        public void SendEvent()
        {
            // The message is empty, so the event carries only its attached context properties.
            _logger.Information(string.Empty);
        }

        public void Dispose()
        {
            // Disposing flushes and closes the logger's sinks. Wrappers made by AddAttribute hold
            // their own loggers and are not disposed here.
            _logger.Dispose();
        }
    }
}
