/*
 * Derives a connection string for the case database from project settings, and supports only the
 * SQL Server engine.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaCommon.Configuration;
using Microsoft.Data.SqlClient;

namespace IXVARO.IxvaroInterop.Configuration
{
	public class DatabaseConfiguration
	{
		private readonly IProjectSettings _projectSettings;

		public DatabaseConfiguration(IProjectSettings projectSettings)
		{
			_projectSettings = projectSettings;
		}

		public string ConnectionString
		{
			get
			{
				// The Access engine throws CaseNotSupportedException and any other value, such as
				// None, throws InvalidOperationException; both messages include the storage path.
				switch (EngineType)
				{
					case DatabaseEngine.MSAccess:
						throw new CaseNotSupportedException("Access cases are not supported. INI: " + _projectSettings.StoragePath);
					case DatabaseEngine.SqlServer:
						return GetSqlServerConnectionString();
					default:
						throw new System.InvalidOperationException("Cannot get connection string: Engine type is set to None. INI: " + _projectSettings.StoragePath);
				}
			}
		}

		private string GetSqlServerConnectionString()
		{
			var connStrBuilder = new SqlConnectionStringBuilder
			{
				DataSource = Server,
				InitialCatalog = Name,
				IntegratedSecurity = _projectSettings.UseWindowsAuthentication
			};

			// With Windows authentication the builder uses integrated security and sets no user
			// name or password; otherwise the stored credentials are added.
			if (!_projectSettings.UseWindowsAuthentication)
			{
				connStrBuilder.UserID = _projectSettings.Username;
				connStrBuilder.Password = _projectSettings.GetPassword();
			}

			return connStrBuilder.ConnectionString;
		}

		/// <summary>
		/// These properties read the settings object on each call rather than caching its values.
		/// </summary>
		public DatabaseEngine EngineType
		{
			get { return _projectSettings.EngineType; }
		}

		public string Name
		{
			get { return _projectSettings.Name; }
		}

		public string Server
		{
			get { return _projectSettings.Server; }
		}
	}
}
