using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Ixvaro;

namespace DiscoveryPortal.Api.Ixvaro;

/// <summary>
/// This class represents IXVARO configuration information.
/// </summary>
public sealed class IxvaroConfiguration
{
    /// <summary>
    /// Gets or sets the IXVARO database configuration information.
    /// </summary>
    public IxvaroDatabaseConfiguration Database { get; set; }

    /// <summary>
    /// Gets or sets the IXVARO configuration mode to use.
    /// </summary>
    public IxvaroConfigurationMode Mode { get; set; }

    /// <summary>
    /// This method converts the information within this class into <see cref="DiscoveryPortal.Ixvaro.IxvaroConfiguration"/> form.
    /// </summary>
    /// <returns>The IXVARO configuration information in interface form.</returns>
    public DiscoveryPortal.Ixvaro.IxvaroConfiguration ToInterface()
    {
        // Mode is not carried across; only the database settings reach the interface form, and a
        // null Database passes through as null.
        return new DiscoveryPortal.Ixvaro.IxvaroConfiguration( Database?.ToInterface() );
    }

    /// <summary>
    /// This method converts the information within this class into <see cref="IxvaroConfiguration"/> form.
    /// </summary>
    /// <returns>The IXVARO configuration information in interface form.</returns>
    internal static IxvaroConfiguration Create( DiscoveryPortal.Ixvaro.IxvaroConfiguration configuration )
    {
        // A missing configuration maps to null rather than to an empty default.
        if ( configuration == null )
        {
            return null;
        }

        // Mode is left at its default here because the interface form supplies only database
        // settings.
        return new IxvaroConfiguration
        {
            Database = IxvaroDatabaseConfiguration.Create( configuration.Database )
        };
    }

    internal static IxvaroConfiguration CreateDefault( IEnumerable<IxvaroConfigurationMode> enabledConfigurations )
    {
        // The local IXVARO configuration is chosen only when it is among the enabled modes; otherwise the mode is custom,
        // and the database settings start empty.
        return new IxvaroConfiguration
        {
            Mode = enabledConfigurations.Contains( IxvaroConfigurationMode.LocalConfiguration ) ? IxvaroConfigurationMode.LocalConfiguration : IxvaroConfigurationMode.CustomConfiguration,
            Database = new IxvaroDatabaseConfiguration()
        };
    }
}
