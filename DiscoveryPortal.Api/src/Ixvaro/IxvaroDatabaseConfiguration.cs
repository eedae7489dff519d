using System;

namespace DiscoveryPortal.Api.Ixvaro;

/// <summary>
/// This class is used to persist and retrieve database connection information for the IXVARO database.
/// </summary>
[Serializable]
public sealed class IxvaroDatabaseConfiguration
{
    /// <summary>
    /// Gets or sets the name of the IXVARO database on SQL Server.
    /// </summary>
    public string Database { get; set; } = "";

    /// <summary>
    /// Gets or sets whether or not we should use Windows authentication when connecting to the IXVARO database.
    /// </summary>
    public bool UseWindowsAuthentication { get; set; } = default;

    /// <summary>
    /// Gets or sets the SQL Server login to use when UseWindowsAuthentication is false.
    /// </summary>
    public string Login { get; set; } = "";

    /// <summary>
    /// Gets or sets the SQL Server password when UseWindowsAuthentication is false.
    /// </summary>
    public string Password { get; set; } = "";

    /// <summary>
    /// Gets or sets the IP address or host name of SQL Server hosting the IXVARO Database.
    /// </summary>
    public string Server { get; set; } = "";

    /// <summary>
    /// This method converts the information into instances of <see cref="IxvaroDatabaseConfiguration"/>.
    /// </summary>
    /// <param name="configuration">The configuration information potentially containing SQL Server connection information for IXVARO.</param>
    /// <returns>Null if <paramref name="configuration"/> is null, otherwise its equivalent within the <see cref="IxvaroDatabaseConfiguration"/> form.</returns>
    public static IxvaroDatabaseConfiguration Create( DiscoveryPortal.Ixvaro.IxvaroDatabaseConfiguration configuration )
    {
        // Null in gives null out, so callers must handle a missing database section.
        if ( configuration == null )
        {
            return null;
        }

        // Password is copied along with the other values, so this object carries the credential in
        // plain form wherever it is sent.
        return new IxvaroDatabaseConfiguration
        {
            Database               = configuration.Database,
            Login                  = configuration.Login,
            Password               = configuration.Password,
            Server                 = configuration.Server,
            UseWindowsAuthentication  = configuration.UseWindowsAuthentication
        };
    }

    /// <summary>
    /// This method converts the information into instances of <see cref="DiscoveryPortal.Ixvaro.IxvaroDatabaseConfiguration"/>.
    /// </summary>
    /// <returns>An instance of <see cref="DiscoveryPortal.Ixvaro.IxvaroDatabaseConfiguration"/>.</returns>
    public DiscoveryPortal.Ixvaro.IxvaroDatabaseConfiguration ToInterface()
    {
        // Arguments are positional in the order server, database, Windows authentication, login,
        // password; reordering them would silently swap same-typed values.
        return new DiscoveryPortal.Ixvaro.IxvaroDatabaseConfiguration( Server,  Database, UseWindowsAuthentication, Login, Password );
    }
}
