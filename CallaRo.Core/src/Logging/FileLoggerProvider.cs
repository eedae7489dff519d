/*
 * Builds one Serilog logger when the provider is constructed. It writes Information-level and
 * higher events as compact JSON to transfer.log in the GetConfigurationLogs folder under the log
 * directory.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using CallaRo.Core.Interfaces.Logging;
using Serilog;
using Serilog.Events;
using Serilog.Formatting.Compact;
namespace CallaRo.Core.Logging
{
	[ExcludeFromCodeCoverage]
	internal sealed class FileLoggerProvider : IFileLoggerProvider
	{
		private const long _LOG_SIZE_LIMIT = 100L * 1024 * 1024; //100MB

		public FileLoggerProvider()
		{
			FileLogger = CreateLogger();
		}

		public ILogger FileLogger { get; }

		private ILogger CreateLogger()
		{
			void FileSink(Serilog.Configuration.LoggerSinkConfiguration c)
			{
				c.File(new CompactJsonFormatter(),
					Path.Combine(Constants.LogDirectory, "GetConfigurationLogs", "transfer.log"),
					rollingInterval: RollingInterval.Day,
					fileSizeLimitBytes: _LOG_SIZE_LIMIT,
					rollOnFileSizeLimit: true);
			}

			// The file sink is wrapped in Async, so writes run on a background worker. A new file
			// starts each day and whenever the current one reaches 100 MB.
			return new LoggerConfiguration()
				.MinimumLevel.Is(LogEventLevel.Information)
				.WriteTo.Async(FileSink)
				.CreateLogger();
		}
	}
}
