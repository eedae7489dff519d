/*
 * Tests exporting workflow definitions from one repository to JSON and importing them into
 * another, with Moq mocks for the repositories. Target wires one mocked provider through a
 * configuration repository to the base path, version, workflow, task and step repositories.
 * ExportAsync serializes SourceDefinitions, and each test deserializes the result into a fresh
 * Target set up as empty, as holding matching rows, or as unreachable. The tests then verify which
 * Add and Update calls were made and with which ids. Import has to rewrite references, putting the
 * ids that the target returns or already holds in place of the exported ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Moq;
using Newtonsoft.Json.Linq;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.DatabaseRepository;
using VELMELIA.WorkflowEngine.DatabaseRepository.Serializers;
using VELMELIA.WorkflowEngine.Repository;
using Xunit;

namespace VELMELIA.WorkflowEngine.DatabaseRepository.Tests
{
    public class RepositorySerializerTests
    {
        // Exported repository: base path 2, agent version 3, workflow 4 whose step 1 runs task 7.
        private static DefinitionConfiguration SourceDefinitions() => new DefinitionConfiguration(
            new List<WorkflowDefinitionData> { new WorkflowDefinitionData(new WorkflowDefinitionId(4), "Import", "imports files", "1", 2, WorkflowType.UserInitiated, "", true) },
            new List<TaskDefinitionData>
            {
                new TaskDefinitionData(new TaskDefinitionId(7), "Extract", "", "Agent", false, new BaseAgentLibraryPathId(2), "wrapper.exe",
                                       BaseAgentLibraryPathId.EmptyPathId, "extract.dll", true, 3, 4, FailedTaskAction.Retry, false),
            },
            new List<WorkflowStepsData> { new WorkflowStepsData(new WorkflowDefinitionId(4), new StepSequence(1), new StepDefinitionId(7), true, false) },
            new List<BaseAgentLibraryPath> { new BaseAgentLibraryPath(BaseAgentLibraryPathId.EmptyPathId, "BasePathIsNotUsed", ""), new BaseAgentLibraryPath(new BaseAgentLibraryPathId(2), "Agents", "/opt/agents") },
            new List<AgentApplicationVersionData> { new AgentApplicationVersionData(new AgentApplicationVersionId(3), "Agent", "2.1", true) });

        /// <summary>
        /// Provider gives the configuration repository, which gives the definitions repository and
        /// the version repository; the definitions repository gives the four table repositories.
        /// Tests add further setups on the public mocks.
        /// </summary>
        private sealed class Target
        {
            public readonly Mock<IDatabaseRepositoryProvider> Provider = new Mock<IDatabaseRepositoryProvider>();
            public readonly Mock<IBaseAgentLibraryPathsRepository> BasePaths = new Mock<IBaseAgentLibraryPathsRepository>();
            public readonly Mock<IAgentApplicationVersionRepository> Versions = new Mock<IAgentApplicationVersionRepository>();
            public readonly Mock<IWorkflowDefinitionRepository> Workflows = new Mock<IWorkflowDefinitionRepository>();
            public readonly Mock<ITaskDefinitionRepository> TaskDefinitions = new Mock<ITaskDefinitionRepository>();
            public readonly Mock<IWorkflowStepsRepository> Steps = new Mock<IWorkflowStepsRepository>();
            public readonly Mock<IDefinitionsRepository> Definitions = new Mock<IDefinitionsRepository>();

            /// <summary>
            /// reachable drives the connection test result, and a failed result carries the message
            /// that the import is expected to throw.
            /// </summary>
            public Target(bool reachable = true)
            {
                var configuration = new Mock<IConfigurationRepository>();
                Provider.Setup(x => x.ValidateRepositoryAvailableAsync())
                        .ReturnsAsync(new RepositoryConnectionTestResult(reachable, reachable, reachable ? "" : "Cannot open database"));
                Provider.Setup(x => x.ConfigurationRepository).Returns(configuration.Object);
                configuration.Setup(x => x.DefinitionsRepository).Returns(Definitions.Object);
                configuration.Setup(x => x.AgentApplicationVersionRepository).Returns(Versions.Object);
                Definitions.Setup(x => x.BaseAgentLibraryPaths).Returns(BasePaths.Object);
                Definitions.Setup(x => x.WorkflowDefinitions).Returns(Workflows.Object);
                Definitions.Setup(x => x.TaskDefinitions).Returns(TaskDefinitions.Object);
                Definitions.Setup(x => x.WorkflowSteps).Returns(Steps.Object);
            }

            /// <summary>
            /// Each call builds a new serializer over the same mocked provider.
            /// </summary>
            public IRepositorySerializer Serializer() => new DatabaseRepositorySerializer(Provider.Object, new WorkflowDataSerializerProvider());
        }

        /// <summary>
        /// The export only reads GetDefinitionsAsync, so the source needs no setups beyond the
        /// wiring.
        /// </summary>
        private static async Task<string> ExportAsync()
        {
            var source = new Target();
            source.Definitions.Setup(x => x.GetDefinitionsAsync()).ReturnsAsync(SourceDefinitions());
            return await source.Serializer().SerializeAsync(RepositorySerializations.All, 100);
        }

        [Fact]
        public async Task ExportedRepositoryImportsIntoAnEmptyOneWithNewIds()
        {
            // The envelope carries a version number and one entry per table, in the order that the
            // import needs for references: paths and versions first, then workflows and tasks,
            // then steps.
            var json = await ExportAsync();
            var envelope = JObject.Parse(json);
            Assert.Equal(1, (int)envelope["SerializationVersion"]);
            Assert.Equal(new[] { "BaseAgentLibraryPaths", "AgentApplicationVersion", "WorkflowDefinitions", "TaskDefinitions", "WorkflowSteps" },
                         envelope["TableData"].Select(x => (string)x["TableName"]));
            // The first table's data is exactly the row for path 2, so the EmptyPathId row from
            // the source is not exported.
            Assert.Equal("2|Agents|/opt/agents", (string)envelope["TableData"][0]["Data"]);

            var target = new Target();
            // An empty target where each Add returns a new id: base path 20, version 30, workflow
            // 40 and task 70. Capture.In records the task and step rows passed in.
            target.BasePaths.Setup(x => x.GetAllBasePathsAsync()).ReturnsAsync(new List<BaseAgentLibraryPath>());
            target.BasePaths.Setup(x => x.AddBasePathAsync(It.IsAny<BaseAgentLibraryPath>())).ReturnsAsync(new BaseAgentLibraryPathId(20));
            target.Versions.Setup(x => x.GetApplicationVersionsAsync()).ReturnsAsync(new List<AgentApplicationVersionData>());
            target.Versions.Setup(x => x.AddApplicationVersionAsync(It.IsAny<AgentApplicationVersionData>())).ReturnsAsync(new AgentApplicationVersionId(30));
            target.Workflows.Setup(x => x.GetWorkflowDefinitionsAsync()).ReturnsAsync(new List<WorkflowDefinitionData>());
            target.Workflows.Setup(x => x.AddWorkflowDefinitionAsync(It.IsAny<WorkflowDefinitionData>())).ReturnsAsync(new WorkflowDefinitionId(40));
            var addedTasks = new List<TaskDefinitionData>();
            target.TaskDefinitions.Setup(x => x.GetTaskDefinitionsAsync()).ReturnsAsync(new List<TaskDefinitionData>());
            target.TaskDefinitions.Setup(x => x.AddTaskDefinitionAsync(Capture.In(addedTasks))).ReturnsAsync(new TaskDefinitionId(70));
            var addedSteps = new List<WorkflowStepsData>();
            target.Steps.Setup(x => x.GetAllWorkflowStepsAsync()).ReturnsAsync(new List<WorkflowStepsData>());
            target.Steps.Setup(x => x.AddWorkflowStepAsync(Capture.In(addedSteps))).Returns(Task.CompletedTask);

            await target.Serializer().DeserializeAsync(json);

            target.BasePaths.Verify(x => x.AddBasePathAsync(It.Is<BaseAgentLibraryPath>(p => p.PathName == "Agents" && p.BasePath == "/opt/agents")), Times.Once);
            target.Workflows.Verify(x => x.AddWorkflowDefinitionAsync(It.Is<WorkflowDefinitionData>(w => w.Name == "Import" && w.IsBlocking)), Times.Once);
            var task = Assert.Single(addedTasks);
            // The added task carries NoId, its exe path reference 2 is rewritten to the new id 20,
            // and the empty library path stays EmptyPathId.
            Assert.Equal(TaskDefinitionId.NoId, task.Id);
            Assert.Equal(20, (int)task.BaseExePathId);
            Assert.Equal(BaseAgentLibraryPathId.EmptyPathId, task.BaseLibraryPathId);
            Assert.Equal(FailedTaskAction.Retry, task.FailureAction);
            var step = Assert.Single(addedSteps);
            // The step's workflow reference goes from 4 to 40 and its task reference from 7 to 70,
            // both ids that the Add calls returned.
            Assert.Equal(40, (int)step.WorkflowDefinitionId);
            Assert.Equal(70, (int)step.StepDefinitionId);
        }

        [Fact]
        public async Task ImportUpdatesDefinitionsThatAlreadyExistByName()
        {
            var json = await ExportAsync();
            var target = new Target();
            // Every exported row has a match in the target by name: path Agents as 9, version
            // Agent 2.1 as 8 but not latest, workflow Import as 6, two Extract tasks 71 and 72
            // that differ only in the bitness flag, and a step at sequence 1 of workflow 6.
            target.BasePaths.Setup(x => x.GetAllBasePathsAsync()).ReturnsAsync(new List<BaseAgentLibraryPath> { new BaseAgentLibraryPath(new BaseAgentLibraryPathId(9), "Agents", "/old") });
            target.Versions.Setup(x => x.GetApplicationVersionsAsync()).ReturnsAsync(new List<AgentApplicationVersionData> { new AgentApplicationVersionData(new AgentApplicationVersionId(8), "Agent", "2.1", false) });
            target.Workflows.Setup(x => x.GetWorkflowDefinitionsAsync()).ReturnsAsync(new List<WorkflowDefinitionData> { new WorkflowDefinitionData(new WorkflowDefinitionId(6), "Import", "", "0", 1, WorkflowType.UserInitiated, "", false) });
            target.TaskDefinitions.Setup(x => x.GetTaskDefinitionsAsync()).ReturnsAsync(new List<TaskDefinitionData>
            {
                new TaskDefinitionData(new TaskDefinitionId(71), "Extract", "", "Agent", false, new BaseAgentLibraryPathId(9), "", BaseAgentLibraryPathId.EmptyPathId, "old.dll", false, 1, 1, FailedTaskAction.Retry, false),
                new TaskDefinitionData(new TaskDefinitionId(72), "Extract", "", "Agent", true, new BaseAgentLibraryPathId(9), "", BaseAgentLibraryPathId.EmptyPathId, "old32.dll", false, 1, 1, FailedTaskAction.Retry, false),
            });
            target.Steps.Setup(x => x.GetAllWorkflowStepsAsync()).ReturnsAsync(new List<WorkflowStepsData> { new WorkflowStepsData(new WorkflowDefinitionId(6), new StepSequence(1), new StepDefinitionId(5), false, false) });

            await target.Serializer().DeserializeAsync(json);

            // Each match is updated in place and keeps the target's id, so path 9 takes the
            // exported location, version 8 becomes latest and workflow 6 takes version "1", with
            // no Add calls.
            target.BasePaths.Verify(x => x.UpdateBasePathAsync(It.Is<BaseAgentLibraryPath>(p => (int)p.Id == 9 && p.BasePath == "/opt/agents")), Times.Once);
            target.BasePaths.Verify(x => x.AddBasePathAsync(It.IsAny<BaseAgentLibraryPath>()), Times.Never);
            target.Versions.Verify(x => x.UpdateApplicationVersionAsync(It.Is<AgentApplicationVersionData>(v => (int)v.Id == 8 && v.IsLatestVersion)), Times.Once);
            target.Workflows.Verify(x => x.UpdateWorkflowDefinitionAsync(It.Is<WorkflowDefinitionData>(w => (int)w.Id == 6 && w.WorkflowVersion == "1")), Times.Once);
            target.Workflows.Verify(x => x.AddWorkflowDefinitionAsync(It.IsAny<WorkflowDefinitionData>()), Times.Never);
            // Matched on activity and bitness: the 64-bit definition 71 takes the imported values.
            target.TaskDefinitions.Verify(x => x.UpdateTaskDefinitionAsync(It.Is<TaskDefinitionData>(t => (int)t.Id == 71 && t.TaskLibraryFileLocation == "extract.dll" && (int)t.BaseExePathId == 9)), Times.Once);
            target.TaskDefinitions.Verify(x => x.AddTaskDefinitionAsync(It.IsAny<TaskDefinitionData>()), Times.Never);
            // The existing step at workflow 6, sequence 1 now points at task 71 and becomes
            // blocking, so steps match on workflow and sequence rather than on task.
            target.Steps.Verify(x => x.UpdateWorkflowStepAsync(It.Is<WorkflowStepsData>(s => (int)s.WorkflowDefinitionId == 6 && (int)s.StepDefinitionId == 71 && s.IsBlocking)), Times.Once);
            target.Steps.Verify(x => x.AddWorkflowStepAsync(It.IsAny<WorkflowStepsData>()), Times.Never);
        }

        [Fact]
        public void TextHoldingTheSeparatorReadsBack()
        {
            var serializer = new TaskDefinitionsSerializer();
            // The description holds a pipe and the exe path ends in a backslash, so the serializer
            // has to escape both for the row to split back into the same fields.
            var task = new TaskDefinitionData(new TaskDefinitionId(7), "Extract", "text | images", "Agent", false, new BaseAgentLibraryPathId(2), @"C:\agents\",
                                              BaseAgentLibraryPathId.EmptyPathId, "extract.dll", true, 3, 4, FailedTaskAction.Retry, false);

            var read = serializer.DeserializeWorkflowData(serializer.SerializeWorkflowData(task));

            Assert.Equal("text | images", read.Description);
            Assert.Equal(@"C:\agents\", read.AgentWrapperExePath);
            Assert.Equal("extract.dll", read.TaskLibraryFileLocation);
            // A row that needs no escaping is written and read as before.
            Assert.Equal(@"2|Agents|C:\agents\", new BaseAgentLibraryPathsSerializer().SerializeWorkflowData(new BaseAgentLibraryPath(new BaseAgentLibraryPathId(2), "Agents", @"C:\agents\")));
        }

        [Fact]
        public async Task UnreachableRepositoryOrBadRowsStopTheImport()
        {
            var json = await ExportAsync();

            // When the connection test fails, the import throws with the provider's message before
            // it reads any repository.
            var offline = new Target(reachable: false);
            var failure = await Assert.ThrowsAsync<RepositoryConnectionFailureException>(() => offline.Serializer().DeserializeAsync(json));
            Assert.Equal("Cannot open database", failure.Message);
            offline.BasePaths.Verify(x => x.GetAllBasePathsAsync(), Times.Never);

            var target = new Target();
            // Replacing the exported path id with a letter makes the id parse fail, and the
            // message names the bad value.
            var broken = json.Replace("2|Agents|/opt/agents", "x|Agents|/opt/agents");
            var bad = await Assert.ThrowsAsync<InvalidSerializationStringException>(() => target.Serializer().DeserializeAsync(broken));
            Assert.Contains("x is not an int", bad.Message);
            // This step row has only four parts, while WorkflowStepsData takes five values, so the
            // row is refused.
            Assert.Throws<InvalidSerializationStringException>(() => new WorkflowStepsSerializer().DeserializeWorkflowData("4|1|7|True"));
        }
    }
}
