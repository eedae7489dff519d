using System;
using System.Collections.Generic;
using Moq;
using VELMELIA.GenUtils.Util;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;
using Xunit;

namespace VELMELIA.WorkflowEngine.Repository.Tests
{
    public class ConfigurationProviderTests
    {
        /// <summary>
        /// Builds a snapshot whose only setting is the refresh interval, as text.
        /// </summary>
        private static WorkflowEngineConfiguration Snapshot(string refreshSeconds) =>
            new WorkflowEngineConfiguration(new List<BrokerInstanceInfo>(), new List<AgentApplicationVersionData>(), null,
                new GeneralConfigurationSettings(new Dictionary<string, string> { [GeneralConfigurationSettings.ConfigurationRefreshSecondsKey] = refreshSeconds }),
                null, null);

        [Fact]
        public void RefreshLoadsOnceThenReloadsOnTheTimerAtTheStoredInterval()
        {
            var first = Snapshot("12");
            var second = Snapshot("45");
            var repository = new Mock<IConfigurationRepository>();
            // Initial load, then the first timer reload, then a reload that fails.
            repository.SetupSequence(x => x.GetAllWorkflowEngineConfigurationSettings())
                      .Returns(first)
                      .Returns(second)
                      .Throws(new RepositoryConnectionFailureException("down"));

            Func<int> timerCallback = null;
            int firstDueTime = 0;
            var factory = new Mock<IUtilityFactory>();
            // Captures the timer callback so the test can fire it. The callback's return value is
            // the next interval.
            factory.Setup(x => x.CreateTimer(It.IsAny<Func<int>>(), It.IsAny<int>()))
                   .Callback<Func<int>, int>((callback, dueTime) => { timerCallback = callback; firstDueTime = dueTime; })
                   .Returns(Mock.Of<ITimer>());

            var provider = new WorkflowEngineConfigurationProvider(repository.Object, factory.Object);
            // Nothing is loaded before the refresh starts.
            Assert.Null(provider.GetWorkflowEngineConfiguration());

            provider.StartConfigurationRefresh();
            // A second start does nothing more: one load and one timer.
            provider.StartConfigurationRefresh();
            Assert.Same(first, provider.GetWorkflowEngineConfiguration());
            // The timer's first due time is the stored 12, passed through as it is.
            Assert.Equal(12, firstDueTime);
            factory.Verify(x => x.CreateTimer(It.IsAny<Func<int>>(), It.IsAny<int>()), Times.Once);

            // A timer firing swaps in the new snapshot and asks for its interval next.
            Assert.Equal(45, timerCallback());
            Assert.Same(second, provider.GetWorkflowEngineConfiguration());

            // A failed reload keeps the previous snapshot and its interval.
            Assert.Equal(45, timerCallback());
            Assert.Same(second, provider.GetWorkflowEngineConfiguration());
        }
    }
}
