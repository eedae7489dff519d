using System;

namespace DiscoveryPortal.Ixvaro;

[Serializable]
public record IxvaroDatabaseConfiguration
{
	public IxvaroDatabaseConfiguration() { }
	/// <summary>
	/// Sets every connection field at once; values are stored as given.
	/// </summary>
	public IxvaroDatabaseConfiguration(string server, string database, bool useWindowsAuthentication, string login, string password)
	{
		Server = server;
		Database = database;
		UseWindowsAuthentication = useWindowsAuthentication;
		Login = login;
		Password = password;
	}

	/// <summary>
	/// Creates a copy of the configuration object
	/// </summary>
	/// <param name="configuration"></param>
	/// <returns>The new copy of the <paramref name="configuration"/></returns>
	public static IxvaroDatabaseConfiguration Create(IxvaroDatabaseConfiguration configuration)
	{
		// Null in gives null out, so callers can copy an absent configuration.
		if (configuration == null) return null;

		// Field-by-field copy; all members are strings or bool, so the copy shares no mutable
		// state with the source.
		IxvaroDatabaseConfiguration value = new()
		{
			Database = configuration.Database,
			Login = configuration.Login,
			Password = configuration.Password,
			Server = configuration.Server,
			UseWindowsAuthentication = configuration.UseWindowsAuthentication
		};

		return value;
	}
	/// <summary>
	/// Decrypted database name for connection to case database
	/// </summary>
	public string Database { get; init; }
	/// <summary>
	/// Decrypted login information for case database
	/// </summary>
	public string Login { get; init; }
	/// <summary>
	/// Decrypted password for <seealso cref="Login"/>
	/// </summary>
	public string Password { get; init; }
	/// <summary>
	/// Decrypted database server name for case database
	/// </summary>
	public string Server { get; init; }
	/// <summary>
	/// Does <seealso cref="Login"/> use windows authentication
	/// to connect to database users the current windows user
	/// to connect to the database
	/// </summary>
	public bool UseWindowsAuthentication { get; init; }
}
