/*
 * Bundles a case's database settings, path settings and property store into one object. It rejects
 * null for any of the three at construction, so each getter returns its reference without further
 * checks.
 */
using System;

namespace IXVARO.IxvaroInterop.Configuration
{
	public class CaseConfiguration
	{
		private readonly DatabaseConfiguration _database;
		private readonly IPathConfiguration _paths;

		public CaseConfiguration(DatabaseConfiguration database, IPathConfiguration paths, CasePropsManager properties)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (paths == null)
				throw new ArgumentNullException(nameof(paths));

			if (properties == null)
				throw new ArgumentNullException(nameof(properties));

			_database = database;
			_paths = paths;
			Properties = properties;
		}

		public DatabaseConfiguration Database
		{
			get { return _database; }
		}

		public IPathConfiguration Paths
		{
			get { return _paths; }
		}

		public CasePropsManager Properties { get; }
	}
}
