/*
 * Declares the storage contract for broker instance records, each member in blocking and
 * Task-returning forms. Unlike the other add methods here, adding a broker returns no id. Removal
 * and update take the whole BrokerInstanceInfo.
 */
using VELMELIA.WorkflowEngine.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.Repository
{
    [ImmutableObject(true)]
    public interface IBrokerInstanceRepository
    {
        void AddBrokerInstance(BrokerInstanceInfo brokerInstanceInfo);
        Task AddBrokerInstanceAsync(BrokerInstanceInfo brokerInstanceInfo);
        ICollection<BrokerInstanceInfo> GetBrokerInstances();
        Task<ICollection<BrokerInstanceInfo>> GetBrokerInstancesAsync();
        void RemoveBrokerInstance(BrokerInstanceInfo brokerInstance);
        Task RemoveBrokerInstanceAsync(BrokerInstanceInfo brokerInstance);
        /// <summary>
        /// Takes a flag, so the same call can set or clear the primary marking for the named
        /// server.
        /// </summary>
        void SetCurrentPrimaryBrokerInstance(string serverName, bool isPrimaryBroker);
        Task SetCurrentPrimaryBrokerInstanceAsync(string serverName, bool isPrimaryBroker);
        void UpdateBrokerInstance(BrokerInstanceInfo brokerInstanceInfo);
        Task UpdateBrokerInstanceAsync(BrokerInstanceInfo brokerInstanceInfo);
    }
}
