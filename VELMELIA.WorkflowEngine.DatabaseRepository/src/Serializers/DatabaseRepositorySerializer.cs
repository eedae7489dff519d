/*
 * Exports and imports workflow-engine configuration between the database repository and one JSON
 * document. The configuration covers base library paths, agent application versions, workflow
 * definitions, task definitions and workflow steps. SerializeAsync reads every definition through
 * the repository provider, turns each record into a string with a version 1 data serializer, tags
 * it with its table name and wraps the whole list in a single JSON envelope. DeserializeAsync
 * reverses this: it picks a data serializer by the document's SerializationVersion, splits the
 * rows by table name and runs one handler per table in a fixed order. Each handler updates records
 * that match an existing one by a natural key, adds the rest, and writes into a shared dictionary
 * how each exported Id maps to the Id in this database, so later tables can rewrite their
 * references. Both directions first check that the repository is reachable and throw if it is not.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace VELMELIA.WorkflowEngine.DatabaseRepository.Serializers
{
    /// <summary>
    /// Database-backed IRepositorySerializer; holds no state between calls apart from the two
    /// providers, and each import builds its own Id mapping.
    /// </summary>
    internal sealed class DatabaseRepositorySerializer : IRepositorySerializer
    {
        /// <summary>
        /// These strings are the TableName tags written on export and matched on import. They also
        /// prefix the keys of the import's Id mapping, so changing one stops earlier exports from
        /// being read for that table.
        /// </summary>
        private const string AgentApplicationVersionTableName = "AgentApplicationVersion";
        private const string BasePathLibraryTableName = "BaseAgentLibraryPaths";
        private const string TaskDefinitionsTableName = "TaskDefinitions";
        private const string WorkflowDefinitionsTableName = "WorkflowDefinitions";
        private const string WorkflowStepsTableName = "WorkflowSteps";
        /// <summary>
        /// Source of every repository used here and of the connection check run before each import
        /// or export.
        /// </summary>
        private readonly IDatabaseRepositoryProvider RepositoryProvider;
        /// <summary>
        /// Picks the per-version data serializer and creates the JSON envelope for an export.
        /// </summary>
        private readonly IWorkflowDataSerializerProvider WorkflowDataSerializerProvider;

        /// <summary>
        /// Stores both providers as given; nothing is called until a serialize or deserialize
        /// method runs.
        /// </summary>
        internal DatabaseRepositorySerializer(IDatabaseRepositoryProvider repositoryProvider, IWorkflowDataSerializerProvider workflowDataSerializerProvider)
        {
            RepositoryProvider = repositoryProvider;
            WorkflowDataSerializerProvider = workflowDataSerializerProvider;
        }

        /// <summary>
        /// Synchronous form of DeserializeAsync; it blocks on the async method through the RunSync
        /// extension.
        /// </summary>
        public void Deserialize(string serializedRepository)
        {
            DeserializeAsync(serializedRepository).RunSync();
        }

        /// <summary>
        /// Imports a document produced by SerializeAsync and merges it into the database, updating
        /// matching records and adding the others.
        /// </summary>
        public async Task DeserializeAsync(string serializedRepository)
        {
            // The connection check runs before the JSON is parsed, so an unreachable database
            // fails the import before any other work.
            await ValidateDatabaseAsync().ConfigureAwait(false);
            WorkflowSerializationData deserializedRepositoryData = JsonConvert.DeserializeObject<WorkflowSerializationData>(serializedRepository);
            // The version is read from the document itself rather than fixed, so each export is
            // read back with the row format it was written in.
            IWorkflowEngineDataSerializer serializer = WorkflowDataSerializerProvider.GetDataSerializer(deserializedRepositoryData.SerializationVersion);

            // All five lists are built before any handler runs, and each ToList forces every row
            // to be deserialized now. A malformed row therefore stops the import before anything
            // is written.
            IList<BaseAgentLibraryPath> basePathLibraries = GetRelevantDeserializations<BaseAgentLibraryPath>(deserializedRepositoryData.TableData, BasePathLibraryTableName, serializer.DeserializeBaseLibraryPath);
            IList<AgentApplicationVersionData> deserializedAgentApplicationVersions = GetRelevantDeserializations<AgentApplicationVersionData>(deserializedRepositoryData.TableData, AgentApplicationVersionTableName, serializer.DeserializeAgentApplicationVersions);
            IList<WorkflowDefinitionData> deserializedWorkflowDefinitions = GetRelevantDeserializations<WorkflowDefinitionData>(deserializedRepositoryData.TableData, WorkflowDefinitionsTableName, serializer.DeserializeWorkflowDefinition);
            IList<TaskDefinitionData> deserializedTaskDefinitions = GetRelevantDeserializations<TaskDefinitionData>(deserializedRepositoryData.TableData, TaskDefinitionsTableName, serializer.DeserializeTaskDefinition);
            IList<WorkflowStepsData> deserializedWorkflowSteps = GetRelevantDeserializations<WorkflowStepsData>(deserializedRepositoryData.TableData, WorkflowStepsTableName, serializer.DeserializeWorkflowStep);

            // Keys are a table name followed by the exported Id as text; values are the Id that
            // record has in this database. For example, an exported workflow definition with Id 7
            // that is stored as 12 gives the entry "WorkflowDefinitions7" → 12.
            IDictionary<string, int> referenceMapping = new Dictionary<string, int>();

            //Needs to be processed in this order if new import as the new IDs are required.
            await HandleBaseLibraryPathsAsync(basePathLibraries, referenceMapping);
            // The task definition handler reads the base path entries, and the workflow step
            // handler reads both workflow definition and task definition entries. Moving a handler
            // ahead of a table it depends on makes its lookups miss and throw
            // KeyNotFoundException.
            await HandleAgentApplicationVersionAsync(deserializedAgentApplicationVersions, referenceMapping);
            await HandleWorkflowDefinitionsAsync(deserializedWorkflowDefinitions, referenceMapping).ConfigureAwait(false);
            await HandleTaskDefinitionsAsync(deserializedTaskDefinitions, referenceMapping).ConfigureAwait(false);
            await HandleWorkflowStepsAsync(deserializedWorkflowSteps, referenceMapping).ConfigureAwait(false);
        }

        /// <summary>
        /// Synchronous form of SerializeAsync; it blocks on the async method through the RunSync
        /// extension.
        /// </summary>
        public string Serialize(RepositorySerializations serializations, int maxNumberOfEntriesPerRepository)
        {
            return SerializeAsync(serializations, maxNumberOfEntriesPerRepository).RunSync();
        }

        /// <summary>
        /// Builds the export document from the database's current definitions and returns it as
        /// indented JSON.
        /// </summary>
        public async Task<string> SerializeAsync(RepositorySerializations serializations, int maxNumberOfEntriesPerRepository)
        {
            await ValidateDatabaseAsync().ConfigureAwait(false);
            // Exports are always written with data serializer version 1, the same version given to
            // the envelope below. An import later picks the reader from that stored version.
            IWorkflowEngineDataSerializer serializer = WorkflowDataSerializerProvider.GetDataSerializer(1);

            // OK to use repo definitions here since we're just serializing and it contains all data we need in the right form.
            DefinitionConfiguration definitionConfiguration = await RepositoryProvider.ConfigurationRepository.DefinitionsRepository.GetDefinitionsAsync().ConfigureAwait(false);

            // One flat list for all tables; the import does not depend on row order because it
            // filters rows by TableName.
            List<WorkflowItemSerializationData> tableData = new List<WorkflowItemSerializationData>();

            foreach (BaseAgentLibraryPath libraryPath in definitionConfiguration.AllBaseLibraryPaths)
            {
                // A path with exactly this name is left out of the export, so an import neither
                // updates nor adds it.
                if (libraryPath.PathName == "BasePathIsNotUsed") continue;

                string serializedData = serializer.SerializeBaseLibraryPath(libraryPath);
                tableData.Add(new WorkflowItemSerializationData { TableName = BasePathLibraryTableName, Data = serializedData });
            }

            foreach (AgentApplicationVersionData agentApplicationVersionData in definitionConfiguration.AllAgentApplicationVersions)
            {
                string serializedData = serializer.SerializeAgentApplicationVersion(agentApplicationVersionData);
                tableData.Add(new WorkflowItemSerializationData { TableName = AgentApplicationVersionTableName, Data = serializedData });
            }

            foreach (WorkflowDefinitionData workflowDefinition in definitionConfiguration.AllWorkflowDefinitions)
            {
                string serializedData = serializer.SerializeWorkflowDefinition(workflowDefinition);
                tableData.Add(new WorkflowItemSerializationData { TableName = WorkflowDefinitionsTableName, Data = serializedData });
            }

            foreach (TaskDefinitionData taskDefinition in definitionConfiguration.AllTaskDefinitions)
            {
                string serializedData = serializer.SerializeTaskDefinition(taskDefinition);
                tableData.Add(new WorkflowItemSerializationData { TableName = TaskDefinitionsTableName, Data = serializedData });
            }

            // Steps are exported with their original workflow and step definition Ids; the import
            // translates these through the Id mapping.
            foreach (WorkflowStepsData workflowStep in definitionConfiguration.AllWorkflowsSteps)
            {
                string serializedData = serializer.SerializeWorkflowStep(workflowStep);
                tableData.Add(new WorkflowItemSerializationData { TableName = WorkflowStepsTableName, Data = serializedData });
            }

            // The envelope is created with the same version number as the row serializer above, so
            // the import picks the matching reader.
            WorkflowSerializationData mainData = WorkflowDataSerializerProvider.CreateWorkflowSerializationData(1);
            mainData.TableData = tableData;

            // Each row's Data is already a serialized string, so it appears inside this JSON as an
            // escaped string value.
            return JsonConvert.SerializeObject(mainData, Formatting.Indented);
        }

        /// <summary>
        /// Keeps only the rows whose TableName equals the given name, using case-sensitive ordinal
        /// string comparison, and deserializes each row's Data with the supplied function. Rows
        /// with any other table name are ignored; the result keeps document order.
        /// </summary>
        private IList<T> GetRelevantDeserializations<T>(IEnumerable<WorkflowItemSerializationData> serializedData, string tableName, Func<string, T> deserializeString)
        {
            return serializedData.Where(x => x.TableName == tableName).Select(x => deserializeString(x.Data)).ToList();
        }

        /// <summary>
        /// Merges imported agent application versions, matching records on ApplicationName together
        /// with Version. It maps every imported Id to a database Id, whether the version was
        /// updated or added.
        /// </summary>
        private async Task HandleAgentApplicationVersionAsync(IList<AgentApplicationVersionData> deserializedAgentApplicationVersions, IDictionary<string, int> referenceMapping)
        {
            IAgentApplicationVersionRepository agentVersions = RepositoryProvider.ConfigurationRepository.AgentApplicationVersionRepository;
            ICollection<AgentApplicationVersionData> currentAgentVersions = await agentVersions.GetApplicationVersionsAsync().ConfigureAwait(false);
            // For idempotent import, update existing and add non-existing
            var agentVersionsToBeUpdated = new List<AgentApplicationVersionData>();
            // On an empty table no matching is tried, and every imported version goes to the
            // insert step below.
            if (currentAgentVersions.Count > 0)
            {
                // Make plans to update existing
                foreach (var deserializedAgentVersion in deserializedAgentApplicationVersions)
                {
                    // SingleOrDefault throws InvalidOperationException if the database holds more
                    // than one version with the same name and version.
                    var agentVersion = currentAgentVersions.SingleOrDefault(x => x.ApplicationName == deserializedAgentVersion.ApplicationName && x.Version == deserializedAgentVersion.Version);
                    if (agentVersion != null)
                        agentVersionsToBeUpdated.Add(deserializedAgentVersion);
                }

                foreach (var agentVersionToBeUpdated in agentVersionsToBeUpdated)
                {
                    // The matching record is looked up again only to take its database Id, which
                    // replaces the exported Id in the update.
                    var currentAgentVersionId = currentAgentVersions.Single(x => x.ApplicationName == agentVersionToBeUpdated.ApplicationName && x.Version == agentVersionToBeUpdated.Version).Id;
                    // The database Id is kept while name, version and the IsLatestVersion flag
                    // come from the imported record.
                    AgentApplicationVersionData updatedAgentApplicationVersion = new AgentApplicationVersionData(currentAgentVersionId, agentVersionToBeUpdated.ApplicationName, agentVersionToBeUpdated.Version, agentVersionToBeUpdated.IsLatestVersion);
                    await agentVersions.UpdateApplicationVersionAsync(updatedAgentApplicationVersion).ConfigureAwait(false);
                    // The key uses the exported Id so that later lookups written against the
                    // export resolve to the existing record.
                    referenceMapping[AgentApplicationVersionTableName + agentVersionToBeUpdated.Id.ToString()] = (int)currentAgentVersionId;
                }
            }

            // Insert new
            var agentVersionsToBeAdded = deserializedAgentApplicationVersions.Except(agentVersionsToBeUpdated);
            // Except removes the versions already handled above from the imported list and yields
            // each remaining distinct element once.
            foreach (var agentVersionToAdd in agentVersionsToBeAdded)
            {
                // The repository returns the Id it assigned, and that Id is what gets mapped.
                var newAgentVersionId = await agentVersions.AddApplicationVersionAsync(agentVersionToAdd).ConfigureAwait(false);
                referenceMapping[AgentApplicationVersionTableName + agentVersionToAdd.Id.ToString()] = (int)newAgentVersionId;
            }
        }

        /// <summary>
        /// Merges imported base library paths, matching records only on PathName. It fills the
        /// mapping that task definitions use for both of their path references.
        /// </summary>
        private async Task HandleBaseLibraryPathsAsync(IEnumerable<BaseAgentLibraryPath> deserializedBaseAgentLibraryPaths, IDictionary<string, int> referenceMapping)
        {
            IBaseAgentLibraryPathsRepository basePathsRepo = RepositoryProvider.ConfigurationRepository.DefinitionsRepository.BaseAgentLibraryPaths;
            ICollection<BaseAgentLibraryPath> currentBasePaths = await basePathsRepo.GetAllBasePathsAsync().ConfigureAwait(false);
            // For idempotent import, update existing and add non-existing
            var basePathsToBeUpdated = new List<BaseAgentLibraryPath>();
            if (currentBasePaths.Count > 0)
            {
                // Make plans to update existing
                foreach (BaseAgentLibraryPath deserializedBasePath in deserializedBaseAgentLibraryPaths)
                {
                    // SingleOrDefault throws InvalidOperationException if two stored paths share a
                    // PathName.
                    BaseAgentLibraryPath basePath = currentBasePaths.SingleOrDefault(x => x.PathName == deserializedBasePath.PathName);
                    if (basePath != null)
                        basePathsToBeUpdated.Add(deserializedBasePath);
                }

                foreach (BaseAgentLibraryPath basePathToBeUpdated in basePathsToBeUpdated)
                {
                    var currentBasePathId = currentBasePaths.Single(x => x.PathName == basePathToBeUpdated.PathName).Id;
                    // The stored Id is kept while the BasePath value is taken from the import, so
                    // a changed location overwrites the current one.
                    var updatedBasePath = new BaseAgentLibraryPath(currentBasePathId, basePathToBeUpdated.PathName, basePathToBeUpdated.BasePath);
                    await basePathsRepo.UpdateBasePathAsync(updatedBasePath).ConfigureAwait(false);
                    referenceMapping[BasePathLibraryTableName + basePathToBeUpdated.Id.ToString()] = (int)currentBasePathId;
                }
            }

            // Insert new
            var basePathsToBeAdded = deserializedBaseAgentLibraryPaths.Except(basePathsToBeUpdated);
            // Paths whose names are new are added, and the Id the repository returns is mapped
            // from the exported Id.
            foreach (var basePathToAdd in basePathsToBeAdded)
            {
                var newBasePathId = await basePathsRepo.AddBasePathAsync(basePathToAdd).ConfigureAwait(false);
                referenceMapping[BasePathLibraryTableName + basePathToAdd.Id.ToString()] = (int)newBasePathId;
            }
        }

        /// <summary>
        /// Merges imported task definitions, matching records on Activity together with Is32Bit, so
        /// the 32-bit and 64-bit forms of one activity are separate records.
        /// </summary>
        private async Task HandleTaskDefinitionsAsync(IEnumerable<TaskDefinitionData> deserializedTaskDefinitions, IDictionary<string, int> referenceMapping)
        {
            ITaskDefinitionRepository taskDefinitions = RepositoryProvider.ConfigurationRepository.DefinitionsRepository.TaskDefinitions;
            ICollection<TaskDefinitionData> _taskDefinitions = await taskDefinitions.GetTaskDefinitionsAsync().ConfigureAwait(false);

            // For idempotent import, update existing and add non-existing
            var taskDefsToBeUpdated = new List<TaskDefinitionData>();
            if (_taskDefinitions.Count > 0)
            {
                // Make plans to update existing
                foreach (TaskDefinitionData deserializedTaskDef in deserializedTaskDefinitions)
                {
                    var taskDef = _taskDefinitions.SingleOrDefault(x => x.Activity == deserializedTaskDef.Activity && x.Is32Bit == deserializedTaskDef.Is32Bit);
                    if (taskDef != null)
                    {
                        taskDefsToBeUpdated.Add(deserializedTaskDef);
                        // Unlike the two handlers above, this one writes the mapping during
                        // matching. The update loop below then reads the database Id back out of
                        // it.
                        referenceMapping[TaskDefinitionsTableName + deserializedTaskDef.Id.ToString()] = (int)taskDef.Id;
                    }
                }

                foreach (TaskDefinitionData taskDefToBeUpdated in taskDefsToBeUpdated)
                {
                    // The record is rebuilt with its database Id, and both path references are
                    // translated through the base path entries. EmptyPathId is passed through
                    // unchanged. For example, an exported BaseExePathId of 3 whose path was stored
                    // as 9 reads "BaseAgentLibraryPaths3" and becomes BaseAgentLibraryPathId 9.
                    var updatedTaskDef = new TaskDefinitionData(new TaskDefinitionId(referenceMapping[TaskDefinitionsTableName + taskDefToBeUpdated.Id.ToString()]),
                                                                 taskDefToBeUpdated.Activity,
                                                                 taskDefToBeUpdated.Description,
                                                                 taskDefToBeUpdated.ApplicationName,
                                                                 taskDefToBeUpdated.Is32Bit,
                                                                 taskDefToBeUpdated.BaseExePathId == BaseAgentLibraryPathId.EmptyPathId ? BaseAgentLibraryPathId.EmptyPathId : new BaseAgentLibraryPathId(referenceMapping[BasePathLibraryTableName + taskDefToBeUpdated.BaseExePathId.ToString()]),
                                                                 taskDefToBeUpdated.AgentWrapperExePath,
                                                                 taskDefToBeUpdated.BaseLibraryPathId == BaseAgentLibraryPathId.EmptyPathId ? BaseAgentLibraryPathId.EmptyPathId : new BaseAgentLibraryPathId(referenceMapping[BasePathLibraryTableName + taskDefToBeUpdated.BaseLibraryPathId.ToString()]),
                                                                 taskDefToBeUpdated.TaskLibraryFileLocation,
                                                                 taskDefToBeUpdated.QueryForNumberOfInstances,
                                                                 taskDefToBeUpdated.MaxNumberOfInstancesPerWorkspace,
                                                                 taskDefToBeUpdated.MaxNumberOfNewInstancesToSpawn,
                                                                 taskDefToBeUpdated.FailureAction,
                                                                 taskDefToBeUpdated.AvailableSlotChecksIgnoreOtherTaskTypes);
                    // A path Id that is not EmptyPathId and was not imported has no mapping entry,
                    // and the lookup above throws KeyNotFoundException before this update runs.
                    await taskDefinitions.UpdateTaskDefinitionAsync(updatedTaskDef).ConfigureAwait(false);
                }
            }

            // Insert new
            var taskDefsToBeAdded = deserializedTaskDefinitions.Except(taskDefsToBeUpdated);
            foreach (var taskDefToAdd in taskDefsToBeAdded)
            {
                // NoId is given so the repository assigns the Id; the path references are
                // translated in the same way as in the update branch.
                var newTaskDefinition = new TaskDefinitionData(TaskDefinitionId.NoId,
                                                                 taskDefToAdd.Activity,
                                                                 taskDefToAdd.Description,
                                                                 taskDefToAdd.ApplicationName,
                                                                 taskDefToAdd.Is32Bit,
                                                                 taskDefToAdd.BaseExePathId == BaseAgentLibraryPathId.EmptyPathId ? BaseAgentLibraryPathId.EmptyPathId : new BaseAgentLibraryPathId(referenceMapping[BasePathLibraryTableName + taskDefToAdd.BaseExePathId.ToString()]),
                                                                 taskDefToAdd.AgentWrapperExePath,
                                                                 taskDefToAdd.BaseLibraryPathId == BaseAgentLibraryPathId.EmptyPathId ? BaseAgentLibraryPathId.EmptyPathId : new BaseAgentLibraryPathId(referenceMapping[BasePathLibraryTableName + taskDefToAdd.BaseLibraryPathId.ToString()]),
                                                                 taskDefToAdd.TaskLibraryFileLocation,
                                                                 taskDefToAdd.QueryForNumberOfInstances,
                                                                 taskDefToAdd.MaxNumberOfInstancesPerWorkspace,
                                                                 taskDefToAdd.MaxNumberOfNewInstancesToSpawn,
                                                                 taskDefToAdd.FailureAction,
                                                                 taskDefToAdd.AvailableSlotChecksIgnoreOtherTaskTypes);
                var newTaskDefId = await taskDefinitions.AddTaskDefinitionAsync(newTaskDefinition).ConfigureAwait(false);
                // New task definitions are mapped after insertion, so workflow steps can refer to
                // them.
                referenceMapping[TaskDefinitionsTableName + taskDefToAdd.Id.ToString()] = (int)newTaskDefId;
            }
        }

        /// <summary>
        /// Merges imported workflow definitions, matching records only on Name. It maps each
        /// exported Id so that workflow steps can find both their owning workflow and any nested
        /// workflow.
        /// </summary>
        private async Task HandleWorkflowDefinitionsAsync(IEnumerable<WorkflowDefinitionData> deserializedWorkflowDefinitions, IDictionary<string, int> referenceMapping)
        {
            IWorkflowDefinitionRepository workflowDefinitions = RepositoryProvider.ConfigurationRepository.DefinitionsRepository.WorkflowDefinitions;
            ICollection<WorkflowDefinitionData> currentWorkflowDefs = await workflowDefinitions.GetWorkflowDefinitionsAsync().ConfigureAwait(false);
            // For idempotent import, update existing and add non-existing
            IList<WorkflowDefinitionData> workflowDefsToBeUpdated = new List<WorkflowDefinitionData>();
            if (currentWorkflowDefs.Count > 0)
            {
                // Make plans to update existing
                foreach (WorkflowDefinitionData deserializedWorkflowDef in deserializedWorkflowDefinitions)
                {
                    // SingleOrDefault throws InvalidOperationException if two stored workflow
                    // definitions share a Name.
                    var workflowDef = currentWorkflowDefs.SingleOrDefault(x => x.Name == deserializedWorkflowDef.Name);
                    if (workflowDef != null)
                    {
                        workflowDefsToBeUpdated.Add(deserializedWorkflowDef);
                        // Recording the database Id here lets the update loop and later step
                        // lookups resolve this exported Id.
                        referenceMapping[WorkflowDefinitionsTableName + deserializedWorkflowDef.Id.ToString()] = (int)workflowDef.Id;
                    }
                }

                foreach (WorkflowDefinitionData workflowDefToBeUpdated in workflowDefsToBeUpdated)
                {
                    // The type configuration is passed on as its raw string; the other fields come
                    // from the import, and the Id is the one mapped above.
                    var updatedWorkflowDef = new WorkflowDefinitionData(new WorkflowDefinitionId(referenceMapping[WorkflowDefinitionsTableName + workflowDefToBeUpdated.Id.ToString()]),
                                                                 workflowDefToBeUpdated.Name,
                                                                 workflowDefToBeUpdated.Description,
                                                                 workflowDefToBeUpdated.WorkflowVersion,
                                                                 workflowDefToBeUpdated.MaxNumberOfWorkflowsPerWorkspace,
                                                                 workflowDefToBeUpdated.TypeOfWorkflow,
                                                                 workflowDefToBeUpdated.TypeConfiguration.RawConfiguration,
                                                                 workflowDefToBeUpdated.IsBlocking);
                    await workflowDefinitions.UpdateWorkflowDefinitionAsync(updatedWorkflowDef).ConfigureAwait(false);
                }
            }

            // Insert new
            var workflowDefsToBeAdded = deserializedWorkflowDefinitions.Except(workflowDefsToBeUpdated);
            foreach (var workflowDefToAdd in workflowDefsToBeAdded)
            {
                // The imported record is handed to the repository as it is, and the Id returned
                // from the add is the one mapped.
                var newWorkflowDefId = (int)await workflowDefinitions.AddWorkflowDefinitionAsync(workflowDefToAdd).ConfigureAwait(false);
                referenceMapping[WorkflowDefinitionsTableName + workflowDefToAdd.Id.ToString()] = newWorkflowDefId;
            }
        }

        /// <summary>
        /// Merges imported workflow steps. A step has no Id of its own: it is identified by its
        /// workflow definition together with its Sequence. Nothing is added to the mapping, because
        /// no later handler needs steps.
        /// </summary>
        private async Task HandleWorkflowStepsAsync(IEnumerable<WorkflowStepsData> deserializedWorkflowSteps, IDictionary<string, int> referenceMapping)
        {
            IWorkflowStepsRepository workflowSteps = RepositoryProvider.ConfigurationRepository.DefinitionsRepository.WorkflowSteps;
            ICollection<WorkflowStepsData> currentWorkflowSteps = await workflowSteps.GetAllWorkflowStepsAsync().ConfigureAwait(false);
            IList<WorkflowStepsData> workflowStepsToBeUpdated = new List<WorkflowStepsData>();
            // For idempotent import, update existing and add non-existing
            if (currentWorkflowSteps.Count > 0)
            {
                // Make plans to update existing
                foreach (WorkflowStepsData deserializedWorkflowStep in deserializedWorkflowSteps)
                {
                    // Stored steps hold database Ids, so the exported workflow definition Id is
                    // translated first. A step whose workflow definition was not in the document
                    // makes this indexer throw KeyNotFoundException.
                    var currentWorkflowId = new WorkflowDefinitionId(referenceMapping[WorkflowDefinitionsTableName + deserializedWorkflowStep.WorkflowDefinitionId.ToString()]);
                    // For example, a step with exported workflow Id 7 mapped to 12 and Sequence 2
                    // matches the stored step of workflow 12 at Sequence 2.
                    var workflowStep = currentWorkflowSteps.SingleOrDefault(x => x.WorkflowDefinitionId == currentWorkflowId && x.Sequence == deserializedWorkflowStep.Sequence);
                    if (workflowStep != null)
                        workflowStepsToBeUpdated.Add(deserializedWorkflowStep);
                }

                foreach (WorkflowStepsData workflowStep in workflowStepsToBeUpdated)
                {
                    var currentWorkflowDefId = new WorkflowDefinitionId(referenceMapping[WorkflowDefinitionsTableName + workflowStep.WorkflowDefinitionId.ToString()]);
                    // A step either runs another workflow, when IsWorkflowStep is set, or a task
                    // definition, and the flag chooses which mapping prefix to use. For example,
                    // IsWorkflowStep false with StepDefinitionId 4 reads "TaskDefinitions4".
                    var currentStepDefId = new StepDefinitionId(referenceMapping[workflowStep.IsWorkflowStep ? WorkflowDefinitionsTableName + workflowStep.StepDefinitionId.ToString() : TaskDefinitionsTableName + workflowStep.StepDefinitionId.ToString()]);
                    var updatedWorkflowStep = new WorkflowStepsData(currentWorkflowDefId, workflowStep.Sequence, currentStepDefId, workflowStep.IsBlocking, workflowStep.IsWorkflowStep);
                    // The update carries only translated Ids, the sequence and the two flags, so
                    // an existing step is identified purely by workflow and sequence.
                    await workflowSteps.UpdateWorkflowStepAsync(updatedWorkflowStep).ConfigureAwait(false);
                }
            }

            // Insert new
            var workflowStepsToBeAdded = deserializedWorkflowSteps.Except(workflowStepsToBeUpdated);
            // Steps with no stored match are inserted with their references translated exactly as
            // in the update branch.
            foreach (var workflowStepToAdd in workflowStepsToBeAdded)
            {
                var currentWorkflowDefId = new WorkflowDefinitionId(referenceMapping[WorkflowDefinitionsTableName + workflowStepToAdd.WorkflowDefinitionId.ToString()]);
                var currentStepDefId = new StepDefinitionId(referenceMapping[workflowStepToAdd.IsWorkflowStep ? WorkflowDefinitionsTableName + workflowStepToAdd.StepDefinitionId.ToString() : TaskDefinitionsTableName + workflowStepToAdd.StepDefinitionId.ToString()]);
                var newWorkflowStep = new WorkflowStepsData(currentWorkflowDefId, workflowStepToAdd.Sequence, currentStepDefId, workflowStepToAdd.IsBlocking, workflowStepToAdd.IsWorkflowStep);
                await workflowSteps.AddWorkflowStepAsync(newWorkflowStep).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Throws RepositoryConnectionFailureException when the database cannot be reached or the
        /// repository does not exist, carrying the provider's error message and the exception it
        /// caught.
        /// </summary>
        private async Task ValidateDatabaseAsync()
        {
            RepositoryConnectionTestResult result = await RepositoryProvider.ValidateRepositoryAvailableAsync().ConfigureAwait(false);
            if (!result.CanConnect || !result.RepositoryExists)
            {
                throw new RepositoryConnectionFailureException(result.ErrorMessage, result.ConnectionException);
            }
        }
    }
}
