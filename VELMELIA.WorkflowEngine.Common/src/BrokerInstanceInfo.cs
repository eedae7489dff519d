/*
 * Describes one broker server by its name, connection text, priority and whether it is the primary
 * broker. Only the server name is required.
 */
namespace VELMELIA.WorkflowEngine.Common
{
    using System;
    using System.Diagnostics;
    using VELMELIA.GenUtils;

    [DebuggerDisplay("{ServerName, nq}, Priority: {Priority}")]
    public sealed class BrokerInstanceInfo
    {
        /// <summary>
        /// serverName must be non-null, while a null connectionInfo becomes empty. Priority is
        /// stored as given, with no range check.
        /// </summary>
        public BrokerInstanceInfo(String serverName, String connectionInfo, Int32 priority, Boolean isPrimaryBroker)
        {
            this.ServerName = serverName ?? throw new ArgumentNullException(nameof(serverName));
            this.ConnectionInfo = connectionInfo ?? String.Empty;
            this.Priority = priority;
            this.IsPrimaryBroker = isPrimaryBroker;
        }

        public String ConnectionInfo { get; init; }

        public Boolean IsPrimaryBroker { get; init; }

        public Int32 Priority { get; init; }

        /// <summary>
        /// Get-only, so unlike the other properties an object initializer cannot replace it.
        /// </summary>
        public String ServerName { get; }

        public override String ToString() =>
            $"BrokerInstanceInfo: ServerName: {this.ServerName}, Priority: {this.Priority}, IsPrimaryBroker: {this.IsPrimaryBroker}";
    }
}
