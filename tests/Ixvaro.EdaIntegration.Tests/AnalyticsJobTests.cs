using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using EdaIntegrationContract.Case;
using Ixvaro.EdaIntegration.EmailThreading;
using Ixvaro.EdaIntegration.NearDuplicate;
using IXVARO.Eda;
using IXVARO.Eda.Management;
using IXVARO.Eda.Models;
using IXVARO.Eda.Processes;
using IXVARO.Eda.Processes.Analytics;
using IXVARO.Eda.Roots;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;
using Moq;
using VELMELIA.GenUtils.Sql;
using Xunit;

namespace Ixvaro.EdaIntegration.Tests
{
    /// <summary>
    /// Switching near-duplicates or email threading on queues a job for the engine's analytics
    /// process; switching it off cancels the agents running that process.
    /// </summary>
    public class AnalyticsJobTests
    {
        private static Mock<IEdaCase> Case()
        {
            // DefaultValue.Mock makes nested members such as JobsModel, EdaEnvironment and
            // EdaAgents return mocks that Mock.Get can set up.
            var edaCase = new Mock<IEdaCase> { DefaultValue = DefaultValue.Mock };
            edaCase.Setup(c => c.Properties).Returns(new CaseProperties { Uuid = "case", NearDupeDelay = ProcessDelayActions.WaitForUser });
            edaCase.Setup(c => c.Connector).Returns(DbConnector.Parse("Server=127.0.0.1;Database=Case"));
            Mock.Get(edaCase.Object.EdaEnvironment).Setup(e => e.SharedProperties).Returns(new EdaSharedProperties());
            return edaCase;
        }

        /// <summary>The job name the process that the agent's activity creates asks for.</summary>
        private static Activities JobTakenBy(Activities agentActivity)
        {
            var edaCase = Case();
            Activities? taken = null;
            // This records the activity the process asks GetJob for.
            Mock.Get(edaCase.Object.JobsModel).Setup(j => j.GetJob(It.IsAny<Activities>(), It.IsAny<EdaAgent>(), It.IsAny<string>()))
                .Callback<Activities, EdaAgent, string>((a, _, __) => taken = a);
            var process = ProcessFactory.CreateProcess(agentActivity, edaCase.Object, new ProcessConfig { AgentUid = "agent" });
            // ExecuteProcess is non-public, so it is reached by reflection.
            typeof(ProcessBase).GetMethod("ExecuteProcess", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(process, null);
            // If GetJob was never called, taken has no value and .Value throws, which fails the
            // test here.
            return taken.Value;
        }

        [Fact]
        public void Analytics_switched_on_and_off_queue_and_cancel_under_the_engine_process_activity()
        {
            var nearDupes = JobTakenBy(Activities.NearDuplicateDetection);
            // the threading process opens its project's database when built: its activity, which its
            // job base asks for and registers the agent under, is read off an unbuilt instance
            var threading = (Activities)typeof(ProcessBase).GetProperty("Activity", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(FormatterServices.GetUninitializedObject(typeof(EmailThreadingProcess)));
            var edaCase = Case();
            var added = new List<Activities>();
            var cancelled = new List<string>();
            Mock.Get(edaCase.Object.InventoryItemModel).Setup(m => m.GetCountOfInventoryItems()).Returns(1);
            Mock.Get(edaCase.Object.JobsModel).Setup(j => j.AddJob(It.IsAny<Activities>(), It.IsAny<int>(), It.IsAny<string>(), It.IsAny<int>()))
                .Callback<Activities, int, string, int>((a, _, __, ___) => added.Add(a));
            var agents = Mock.Get(edaCase.Object.EdaEnvironment.EdaAgents);
            // agents register under their process's activity (Pid 0: running on this machine)
            agents.Setup(a => a.GetAllNonCancelledAgentsForCase("case")).Returns(new[] { new EdaAgent { Uid = "nd", Activity = nearDupes }, new EdaAgent { Uid = "et", Activity = threading } });
            agents.Setup(a => a.CancelAgent(It.IsAny<string>())).Callback<string>(cancelled.Add);
            var api = new ApiEnvironment(CaseProcessingType.Eda, edaCase.Object.EdaEnvironment);

            // Each analytic is switched on and then off, in this order, which sets the order of
            // both lists checked below.
            var nd = new NearDuplicateManager(api, edaCase.Object);
            nd.Properties.NearDupeEnabled = true;
            nd.UpdateProperties();
            nd.Properties.NearDupeEnabled = false;
            nd.UpdateProperties();
            var et = new EmailThreadingManager(api, edaCase.Object);
            et.Properties.EmailThreadingEnabled = true;
            et.UpdateProperties();
            et.Properties.EmailThreadingEnabled = false;
            et.UpdateProperties();

            // One job per switch-on, queued under the activity the process asks for, not the
            // agent's.
            Assert.Equal(new[] { nearDupes, threading }, added.ToArray());
            // Exactly one cancellation per switch-off, so neither manager cancels the other's
            // agent.
            Assert.Equal(new[] { "nd", "et" }, cancelled);
        }
    }
}
