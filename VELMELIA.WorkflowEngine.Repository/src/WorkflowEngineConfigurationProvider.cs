/*
 * Keeps the latest engine configuration snapshot in memory and reloads it periodically.
 * StartConfigurationRefresh loads once synchronously and then creates a timer with
 * RefreshConfigurationData as the callback and the interval from the loaded settings. The callback
 * reloads the snapshot and returns the current interval. A lock guards only the swap and the read
 * of the snapshot reference, so the slow repository call never blocks readers.
 */
using System.Runtime.CompilerServices;

namespace VELMELIA.WorkflowEngine.Repository
{
    using System;
    using VELMELIA.GenUtils.Util;

    public sealed class WorkflowEngineConfigurationProvider : IWorkflowEngineConfigurationProvider
    {
        private readonly object ConfigLock = new object();
        private readonly IConfigurationRepository ConfigurationRepository;
        private readonly IUtilityFactory UtilityFactory;
        private ITimer refreshConfigurationSettingsTimer;
        private WorkflowEngineConfiguration workflowEngineConfiguration;

        public WorkflowEngineConfigurationProvider(IConfigurationRepository configurationRepository, IUtilityFactory utilityFactory)
        {
            this.ConfigurationRepository = configurationRepository;
            this.UtilityFactory = utilityFactory;
        }

        private int RefreshInterval => this.workflowEngineConfiguration.GeneralSettings.ConfigurationRefreshSeconds;

        /// <summary>
        /// Returns null until StartConfigurationRefresh has loaded a snapshot.
        /// </summary>
        public WorkflowEngineConfiguration GetWorkflowEngineConfiguration()
        {
            lock (this.ConfigLock)
            {
                return this.workflowEngineConfiguration;
            }
        }

        public void StartConfigurationRefresh()
        {
            // A repeat call after the timer exists returns without reloading.
            if (this.refreshConfigurationSettingsTimer != null)
            {
                return;
            }

            this.RefreshConfigurationData();

            this.refreshConfigurationSettingsTimer = this.UtilityFactory.CreateTimer(this.RefreshConfigurationData, this.RefreshInterval);
        }

        private int RefreshConfigurationData()
        {
            // A failed load leaves the previous snapshot in place for readers.
            try
            {
                WorkflowEngineConfiguration workflowConfig = this.ConfigurationRepository.GetAllWorkflowEngineConfigurationSettings();
                lock (this.ConfigLock)
                {
                    this.workflowEngineConfiguration = workflowConfig;
                }
            }
            catch (Exception)
            {
                // Continue on.  The next update will succeed.
            }

            // This is read after the swap, so a change in settings from 60 to 30 seconds is
            // returned by the same call that loads it.
            return this.RefreshInterval;
        }
    }
}
