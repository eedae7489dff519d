using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using NLog;
using NLogLogLevel = NLog.LogLevel;

namespace VELMELIA.Logging
{
	/// <summary>
	/// A log target for <a href="http://nlog-project.org/">NLog</a>.
	/// </summary>
	/// <remarks>
	/// NLog can be configured programmatically or with a XML or NLog Confiuration language external configuration file using current runtime execution application
	/// </remarks>
	public sealed class NLogLogTarget : ILogTarget
	{
		/// <summary>
		/// Name of the NLogLogTarget.
		/// </summary>
		public const string LoggerName = "NLogLogTarget";

		private readonly NLog.Logger Logger;
		public LogLevel LoggingLevel { get; set; } = LogLevel.Info;

		public NLogLogTarget()
		{
			// Every instance logs through the same NLog logger named "NLog", not through
			// LoggerName.
			Logger = LogManager.GetLogger( "NLog" );
		}

		public NLogLogTarget( string nlogConfigurationFile ) : this()
		{
			LoadConfigurationFile( nlogConfigurationFile );
		}

		/// <inheritdoc/>
		public string LogTargetName => NLogLogTarget.LoggerName;

		/// <summary>
		/// Set NLog Configuration File - overrides any NLog Configuration defined in your web.config or application configuration.
		///Ensure that NLog is in your application project bin folder for where this is executing.
		/// </summary>
		/// <param name="nlogConfigurationFile">Path to NLog Configuration file - can be xml or nlog syntax</param>
		public void LoadConfigurationFile( string nlogConfigurationFile )
		{
			// LogManager is static, so loading a file replaces the configuration for every NLog
			// logger in the process, not just this target.
			LogManager.LoadConfiguration( nlogConfigurationFile );
		}

		/// <inheritdoc/>
		public void Log( LogLevel level, string message )
		{
			// Messages below LoggingLevel are dropped before any NLog call, so NLog's own rules
			// only see what passes this filter.
			if( LoggingLevel.IsLevelLoggable( level ) is false )
				return;

			// The mapping covers the six defined levels; any other LogLevel value throws
			// KeyNotFoundException from the indexer.
			var nlogLevel = LogLevelMapping[level];
			Logger.Log( nlogLevel, message );
		}

		private static readonly IDictionary<LogLevel, NLogLogLevel> LogLevelMapping = new Dictionary<LogLevel, NLogLogLevel>
		{
			[LogLevel.Fatal] = NLogLogLevel.Fatal,
			[LogLevel.Error] = NLogLogLevel.Error,
			[LogLevel.Warn] = NLogLogLevel.Warn,
			[LogLevel.Info] = NLogLogLevel.Info,
			[LogLevel.Debug] = NLogLogLevel.Debug,
			[LogLevel.Trace] = NLogLogLevel.Trace
		};

		/// <inheritdoc/>
		public void Log( LogLevel level, [InterpolatedStringHandlerArgument( "", "level" )] VELMELIALoggerInterpolator message )
		{
			// No level check here: the interpolated-string handler receives this target and the
			// level, and CreatedLogMessage is false when the message was not built, so the
			// filtering happens there.
			if (message.CreatedLogMessage)
			{
				var nlogLevel = LogLevelMapping[level];
				Logger.Log(nlogLevel, message.ToStringAndClear());
			}
		}

		/// <inheritdoc/>
		public void Log( LogLevel level, Func<string> messageProvider )
		{
			if( LoggingLevel.IsLevelLoggable( level ) is false )
				return;

			var nlogLevel = LogLevelMapping[level];
			// The provider runs only after the level check, so costly messages are never built
			// when filtered out.
			var message = messageProvider();
			Logger.Log( nlogLevel, message );
		}

		/// <inheritdoc/>
		public void Log( LogLevel level, string format, params object[] args )
		{
			if( LoggingLevel.IsLevelLoggable( level ) is false )
				return;

			var nlogLevel = LogLevelMapping[level];
			Logger.Log( nlogLevel, format, args );
		}

		/// <summary>
		/// Set NLog Configuration Variable at runtime during Application Initialization
		/// </summary>
		/// <param name="variableName">variable name in NLog Config - either .NET Config, XML string, or NLog Config file</param>
		/// <param name="variableValue">Variable Value to set</param>
		public void SetConfigurationVariable( string variableName, string variableValue )
		{
			// Configuration is null until NLog has a configuration, so call this after loading
			// one.
			NLog.LogManager.Configuration.Variables[variableName] = variableValue;
			}
	}
}
