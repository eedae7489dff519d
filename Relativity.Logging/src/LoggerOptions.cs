/*
 * Holds the settings a logger is built from: five string fields that start empty, sink parameters
 * keyed by name, and an optional source of additional data. LoggerOptionsComparer treats two
 * options as equal when those five strings match, and ignores sink parameters and the data getter.
 */
using System;
using System.Collections.Generic;

namespace Relativity.Logging
{
	[Serializable]
	public class LoggerOptions
	{
		public string Application;
		public string ConfigurationFileLocation;
		public string ConnectionString;
		public string SubSystem;
		public string System;

		private readonly Dictionary<string, object> _sinkParameters = new Dictionary<string, object>();

		internal IGetAdditionalData AdditionalDataGetter { get; private set; }
		internal string MachineName => Environment.MachineName;
		internal IReadOnlyDictionary<string, object> SinkParameters => _sinkParameters;

		public LoggerOptions()
		{
			Application = string.Empty;
			ConfigurationFileLocation = string.Empty;
			ConnectionString = string.Empty;
			SubSystem = string.Empty;
			System = string.Empty;
		}

		public void AddSinkParameter(string name, object value)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			// Adding a name that already exists replaces its value.
			_sinkParameters[name] = value;
		}

		public void SetAdditionalDataGetter(IGetAdditionalData additionalDataGetter)
		{
			// A null argument becomes a NullAdditionalDataGetter; until this is called the
			// property is null.
			AdditionalDataGetter = additionalDataGetter ?? new NullAdditionalDataGetter();
		}

		public LoggerOptions Clone()
		{
			// This is a shallow copy, so the clone shares the original's sink-parameter
			// dictionary.
			return (LoggerOptions)MemberwiseClone();
		}
	}

	public class LoggerOptionsComparer : IEqualityComparer<LoggerOptions>
	{
		public bool Equals(LoggerOptions x, LoggerOptions y)
		{
			if (x == null && y == null)
			{
				return true;
			}

			if (x == null)
			{
				return false;
			}

			if (y == null)
			{
				return false;
			}

			return x.Application == y.Application
			       && x.ConfigurationFileLocation == y.ConfigurationFileLocation
			       && x.ConnectionString == y.ConnectionString
			       && x.System == y.System
			       && x.SubSystem == y.SubSystem;
		}

		public int GetHashCode(LoggerOptions x)
		{
			// Each of the five strings must be non-null here, although Equals itself accepts
			// nulls.
			return x.Application.GetHashCode()
			       + x.ConfigurationFileLocation.GetHashCode()
			       + x.ConnectionString.GetHashCode()
			       + x.System.GetHashCode()
			       + x.SubSystem.GetHashCode();
		}
	}
}
