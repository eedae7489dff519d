/*
 * Describes one version of an agent application, optionally with a stored id; the constructor
 * without an id leaves Id as NoId. Name, version and the latest-version flag are stored as given,
 * and DisplayString joins name and version for showing to users.
 */
namespace VELMELIA.WorkflowEngine.Common
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("{Id}, {DisplayString, nq}")]
    public sealed class AgentApplicationVersionData
    {
        public AgentApplicationVersionData(String applicationName, String version, Boolean isLatestVersion) : this(AgentApplicationVersionId.NoId, applicationName, version, isLatestVersion)
        {
        }

        public AgentApplicationVersionId Id { get; } = AgentApplicationVersionId.NoId;

        public AgentApplicationVersionData(AgentApplicationVersionId id, String applicationName, String version, Boolean isLatestVersion)
        {
            this.Id = id;

            this.ApplicationName = applicationName;

            this.Version = version;

            this.IsLatestVersion = isLatestVersion;
        }

        public String ApplicationName { get; init; }

        /// <summary>
        /// Joins name and version, so ApplicationName "Reader" with Version "3.4" gives "Reader
        /// v.3.4"; a null part becomes empty in the interpolation.
        /// </summary>
        public String DisplayString => $"{this.ApplicationName} v.{this.Version}";

        public Boolean  IsLatestVersion { get; init; }

        public String Version { get; init; }

        public override String ToString() =>
            $"AgentApplicationVersion: Application: {this.ApplicationName} Version: {this.Version}";
    }
}
