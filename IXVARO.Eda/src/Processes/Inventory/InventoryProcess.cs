/*
 * Runs the inventory activity: the base class gets the case and configuration, and ExecuteProcess
 * gets an InventoryProcessor through GetAgentProcessor with arguments 0 and true and calls its
 * Execute.
 */
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Management;
using IXVARO.EdaData.Sources;
using IXVARO.EdaCommon;
using IXVARO.EdaData;

namespace IXVARO.Eda.Processes.Inventory
{
    public class InventoryProcess : ProcessBase
    {
        public InventoryProcess(IEdaCase edaCase, ProcessConfig config) : base(edaCase, config)
        {
        }

        protected override Activities Activity => Activities.Inventory;

        protected override void ExecuteProcess()
        {
            GetAgentProcessor<InventoryProcessor>(0, true).Execute();
        }
    }
}
