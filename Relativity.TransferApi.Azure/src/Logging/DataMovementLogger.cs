using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.DataMovement;
using Serilog;

namespace Relativity.TransferApi.Azure.Logging
{
	/// <summary>
	/// Writes the messages of the DataMovement library to a Serilog logger, each at its level.
	/// </summary>
	internal class DataMovementLogger : IDataMovementLogger
	{
		private readonly ILogger _logger;

		public DataMovementLogger(ILogger logger)
		{
			_logger = logger;
		}

		public void Log(LogLevel level, string message)
		{
			switch (level)
			{
				case LogLevel.Error:
					_logger.Error(message);
					break;
				case LogLevel.Warning:
					_logger.Warning(message);
					break;
				case LogLevel.Informational:
					_logger.Debug(message);
					break;
				case LogLevel.Verbose:
					_logger.Verbose(message);
					break;
			}
		}
	}
}
