/*
 * Wraps an IxvaroDatabaseConfiguration in a Credentials record, so it can be copied or rebuilt.
 */
using System;
using DiscoveryPortal.Domain;

namespace DiscoveryPortal.Ixvaro;

[Serializable]
public record IxvaroConfiguration : Credentials
{
	public IxvaroConfiguration() { }
	public IxvaroConfiguration(IxvaroDatabaseConfiguration database) => Database = database;

	internal static IxvaroConfiguration Create(IxvaroConfiguration configuration)
	{
		// Null input gives null instead of throwing.
		if (configuration == null) return null;
		// Only Database is copied, through its own Create, and inherited Credentials members are
		// not set here.
		IxvaroConfiguration value = new()
		{
			Database = IxvaroDatabaseConfiguration.Create(configuration.Database)
		};

		return value;
	}
	public IxvaroDatabaseConfiguration Database { get; init; }

	/// <summary>
	/// Passes the same Database reference and sets no inherited members.
	/// </summary>
	public IxvaroConfiguration ToInterface() => new(Database);
}
