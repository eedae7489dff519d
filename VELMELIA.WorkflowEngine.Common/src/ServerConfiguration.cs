using System;
using System.Collections.Generic;
using System.Linq;

namespace VELMELIA.WorkflowEngine.Common
{
	/// <summary>
	/// Name of the server hosting a <see cref="AgentServices"/>.  While it is not
	/// enforced, there is an expectation that only one <see cref="AgentServices"/>
	/// will exist on any given server.  The server's name is generally considered
	/// as the identifier for this <see cref="AgentServices"/>, and will be used
	/// for that purpose within the system database(s).
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{" + nameof(ServerName) + ", nq}, Cores: {" + nameof(NumberOfCores) + "}")]
	public sealed class ServerConfigurationData
	{
		public ServerConfigurationData(string serverName, int numberOfCores, string connectionInfo, ICollection<AgentApplicationVersionId> installedApplicationVersions)
			: this(serverName, numberOfCores, DateTime.UtcNow, connectionInfo, installedApplicationVersions)
		{

		}

		/// <summary>
		/// A null serverName throws, but a null connectionInfo is stored as it is.
		/// </summary>
		public ServerConfigurationData(string serverName, int numberOfCores, DateTime lastStatusCheck, string connectionInfo, ICollection<AgentApplicationVersionId>? installedApplicationVersions)
		{
			this.ServerName = serverName ?? throw new ArgumentNullException(nameof(serverName));
			this.NumberOfCores = numberOfCores;
			this.LastStatusCheck = lastStatusCheck;
			this.ConnectionInfo = connectionInfo;
			// The versions are copied into a new list, so later changes to the caller's collection
			// do not affect this object. Null becomes an empty list, which GetServersByVersion
			// treats as "any version".
			this.InstalledApplicationVersions = installedApplicationVersions?.ToList() ?? new List<AgentApplicationVersionId>();
		}

		// This is the connection string for when the server opens connections to a sql server to expire timed out tasks
		public string ConnectionInfo { get; init; }

		/// <summary>
		/// Gets a collection of <see cref="AgentApplicationVersionId"/> that define which versions
		/// of applications (installed on external computers)should be used during
		/// processing performed through this server.
		/// </summary>
		public ICollection<AgentApplicationVersionId> InstalledApplicationVersions { get; }

		/// <summary>
		/// Gets or sets the date/time value of the last check for the applications activity.
		/// </summary>
		public DateTime LastStatusCheck { get; init; }

		/// <summary>
		/// Gets or sets the number of logical processor cores available on this machine.
		/// </summary>
		public int NumberOfCores { get; init; }

		/// <summary>
		/// Gets or sets the value that identifies this server in the
		/// network architecture.  In most cases, this value is the same as
		/// the <see cref="System.Environment.MachineName"/>.
		/// </summary>
		public string ServerName { get; }

		/// <summary>
		/// ConnectionInfo is left out of the text, so the connection string does not appear in
		/// logs.
		/// </summary>
		public override string ToString() => $"ServerConfiguration: Servername: {this.ServerName}, Number of cores: {this.NumberOfCores}";
	}

	/// <summary>
	/// Holds the full server set that version filtering works on.
	/// </summary>
	public sealed class ServerConfigurations
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ServerConfigurations"/> class.
		/// </summary>
		/// <param name="serverConfigurationDataCollection"><see cref="IReadOnlyCollection{T}"/>(<see cref="ServerConfiguration"/>) to be used in the returned instance of this <see cref="ServerConfiguration"/>.</param>
		public ServerConfigurations(IReadOnlyCollection<ServerConfigurationData> serverConfigurationDataCollection)
		{
			// The collection is stored without copying, so later changes made by the caller are
			// seen here.
			this.Servers = serverConfigurationDataCollection ?? throw new ArgumentNullException(nameof(serverConfigurationDataCollection));
		}

		public IReadOnlyCollection<ServerConfigurationData> Servers { get; }

		/// <summary>
		/// Method to return a collection of the servers that have the specified version of the application.  This function
		/// will intersect the resulting filtered listing with the provided server listing.
		/// </summary>
		/// <param name="versionData">Version data instance that will be used to used as the filtering criteria.</param>
		/// <param name="serverList">Collection of servers to be intersected with the resulting filtered listing.  This provided list acts as a form of white-listing the resulting servers.</param>
		/// <returns><see cref="ICollection{T}"/> of <see cref="string"/> containing the filtered result set.</returns>
		public ICollection<string> FilterServersByVersion(AgentApplicationVersionData versionData, IEnumerable<string> serverList)
		{
			// The version filter runs first. The intersection then keeps only names found in both
			// lists.
			var serversWithVersion = this.GetServersByVersion(versionData);

			// Intersect gives distinct names in the order of serversWithVersion, not the order of
			// serverList.
			return serversWithVersion.Intersect(serverList).ToList();
		}

		/// <summary>
		/// Method to return a collection of the servers that have the specified version of the application.
		/// </summary>
		/// <param name="versionData">Version data instance that will be used to used as the filtering criteria.</param>
		/// <returns><see cref="ICollection{T}"/> of <see cref="string"/> containing the filtered result set.</returns>
		public ICollection<string> GetServersByVersion(AgentApplicationVersionData versionData)
		{
			// A server with no recorded versions matches every version. versionData must not be
			// null, or the lambda throws.
			return this.Servers.Where(x => x.InstalledApplicationVersions.Contains(versionData.Id) || x.InstalledApplicationVersions.Count == 0).Select(x => x.ServerName).ToList();
		}
	}
}
