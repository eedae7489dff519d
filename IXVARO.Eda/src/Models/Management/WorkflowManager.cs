/*
 * Creates workflow models tied to new processing sessions and starts them in the workflow engine
 * for a case, queuing dependent workflows after imports. The constructor caches queue and execute
 * flags. Only when service control is enabled does it also connect to the engine managers and the
 * jobs repository. QueueWorkflow builds one shared config and starts each workflow through
 * StartWorkflow, which resolves the definition, duplicates and priority.
 */
namespace IXVARO.Eda.Models.Management;

using VELMELIA.WorkflowEngine.Api;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.DatabaseRepository;
using VELMELIA.WorkflowEngine.Repository;
using IXVARO.EdaData;
using System.Collections.Generic;
using System.Linq;

public sealed class WorkflowManager
{
	private readonly IEdaCase EdaCase;
	private IJobsRepository _jobsRepository;

	private IWorkflowActiveJobsManager ActiveWorkflowMgr;
	private IWorkflowEnvironmentManager WorkflowEnvMgr;

	public WorkflowManager(IEdaCase edaCase)
	{
		EdaCase = edaCase;

		// Queuing is allowed when the case is processing or service control is on; execution needs
		// service control alone.
		CanQueueWorkForWorkflows = EdaCase.Properties.IsEdaProcessing || EdaCase.EdaEnvironment.SharedProperties.WFEServiceControlEnabled;
		CanExecuteWorkflows = EdaCase.EdaEnvironment.SharedProperties.WFEServiceControlEnabled;

		CaseGuid = EdaCase.Properties.Uuid;

		// Without service control, the engine managers and the jobs repository stay null.
		if (!CanExecuteWorkflows)
			return;

		var workflowEngineMgr = new WorkflowEngineRoot().GetManager();
		ActiveWorkflowMgr = workflowEngineMgr.GetActiveJobsManager();
		WorkflowEnvMgr = workflowEngineMgr.GetEnvironmentManager();

		var config = new ConfigurationFactory().GetWorkflowEngineSettings(true);
		var repoProvider = new DatabaseRepositoryProvider(config.Connector);
		_jobsRepository = repoProvider.JobsRepository;
	}

	private bool CanExecuteWorkflows { get; set; }

	private bool CanQueueWorkForWorkflows { get; set; }

	private string CaseGuid { get; set; }

	public WorkflowModel CreateWorkflow(DefinedWorkflowType workflowType, string workflowDescription, int procSessId = 0)
	{
		// AddSession registers a session for this type and description, passing procSessId
		// through; the model keeps the new session's Id and the cached flags.
		var workflow = new WorkflowModel(workflowType)
		{
			ProcessingSessionId = EdaCase.ProcessingSessionModel.AddSession(workflowType, workflowDescription, procSessId).Id,
			CanQueueWork = this.CanQueueWorkForWorkflows,
			CanExecute = this.CanExecuteWorkflows,
		};

		return workflow;
	}

	public void QueueWorkflow(WorkflowModel workflow, ICollection<KeyValuePair<string, string>> configProperties = null)
	{
		// Reads the setting live, not the value cached in the constructor, so nothing starts if it
		// is off at call time.
		if (!EdaCase.EdaEnvironment.SharedProperties.WFEServiceControlEnabled)
			return;

		var config = new ProcessConfigInfo
		{
			CaseUid = this.CaseGuid,
		};

		// Extra properties are applied after the session id. The one config object is reused and
		// serialized at each StartWorkflow call, so each workflow gets the values current at that
		// moment.
		config.SetConfigValue("ProcessingSession", workflow.ProcessingSessionId);

		if (configProperties != null)
		{
			foreach (var configProperty in configProperties)
			{
				config.SetConfigValue(configProperty.Key, configProperty.Value);
			}
		}

		// The requested workflow is started without the active list, so the duplicate check never
		// blocks it; the list fetched next already includes it.
		this.StartWorkflow(workflow.WorkflowType, config);

		var caseWorkflows = this.ActiveWorkflowMgr.GetActiveWorkflowsForWorkspace(config.CaseUid);

		var originalProcId = workflow.ProcessingSessionId;

		// Workflows that rely on the import completing need to be queued after the import:
		switch (workflow.WorkflowType)
		{
			case DefinedWorkflowType.ImportAndAnalyze:
				{
					// Batch-clip follow-ups get session 0, then the original id is restored so
					// that ExtractAndIndexWorkflow stays tied to the import's session.
					config.SetConfigValue("ProcessingSession", 0);
					this.StartWorkflow(DefinedWorkflowType.BatcheClipsAnalysisWorkflow, config, caseWorkflows);
					config.SetConfigValue("ProcessingSession", originalProcId);
					this.StartWorkflow(DefinedWorkflowType.ExtractAndIndexWorkflow, config, caseWorkflows);
					break;
				}

			case DefinedWorkflowType.ImportOnly:
				{
					config.SetConfigValue("ProcessingSession", 0);
					this.StartWorkflow(DefinedWorkflowType.ExtractMetadataWorkflow, config, caseWorkflows);
					this.StartWorkflow(DefinedWorkflowType.BatcheclipCreateWorkflow, config, caseWorkflows);
					config.SetConfigValue("ProcessingSession", originalProcId);
					this.StartWorkflow(DefinedWorkflowType.ExtractAndIndexWorkflow, config, caseWorkflows);
					break;
				}
		}
	}

	public void ReEnableCompletedTask(TaskInstanceId taskInstanceId, string activityName)
	{
		var taskInstance = _jobsRepository.TaskInstances.GetTaskInstanceData(taskInstanceId);

		// Takes the first definition matching the activity name; if there is none, or no such
		// child task under the parent workflow, nothing changes.
		var taskDefn = WorkflowEnvMgr.GetTaskDefinitions().FirstOrDefault(x => x.Activity == activityName);

		if (taskDefn == null)
			return;

		var activeTask = this.ActiveWorkflowMgr.GetWorkflowChildTasks(taskInstance.ParentTaskData.ParentWorkflowId).FirstOrDefault(x => x.TaskDefinitionId == taskDefn.Id);

		if (activeTask == null)
			return;

		if (activeTask.Status == TaskWorkStatus.Completed)
			_jobsRepository.Tasks.UpdateTaskStatus(activeTask.Id, TaskWorkStatus.Queued, "Re-activated");
	}

	private static string GetWorkflowVersion(DefinedWorkflowType workflowType)
	{
		return "1";
	}

	/// <summary>
	/// Definitions are looked up by the enum member's name and version "1", which
	/// GetWorkflowVersion returns for every type.
	/// </summary>
	private WorkflowDefinitionData GetWorkflowDefinition(DefinedWorkflowType workflowType)
	{
		string workflowName = workflowType.ToString();
		string workflowVersion = GetWorkflowVersion(workflowType);

		return WorkflowEnvMgr.GetWorkflowDefinitionByNameAndVersion(workflowName, workflowVersion);
	}

	/// <summary>
	/// Import types get 10000, batch-clip analysis and metadata extraction get 100000, and every
	/// other type gets 1000000.
	/// </summary>
	private int GetWorkflowPriority(DefinedWorkflowType workflowType)
	{
		switch (workflowType)
		{
			case DefinedWorkflowType.ImportAndAnalyze:
			case DefinedWorkflowType.ImportOnly:
			case DefinedWorkflowType.Import:
				return 10000;

			case DefinedWorkflowType.BatcheClipsAnalysisWorkflow:
			case DefinedWorkflowType.ExtractMetadataWorkflow:
				return 100000;

			default:
				return 1000000;
		}
	}

	private void StartWorkflow(DefinedWorkflowType workflowType, ProcessConfigInfo config, ICollection<ActiveWorkflowData> caseWorkflows = null)
	{
		var wfDef = GetWorkflowDefinition(workflowType);

		// Check if an active or previously run workflow exists, and cancel starting a new one if so:
		// Allow two to account for import completion occurring over this job execution and possibly running into a second.
		if (caseWorkflows != null && caseWorkflows.Count(x => (int)x.Id == (int)wfDef.Id) >= 2)
			return;

		var pri = this.GetWorkflowPriority(workflowType);

		var wfData = new ActiveWorkflowData(wfDef.Id, config.CaseUid, config.ToJSON())
		{
			Priority = pri,
		};

		this.ActiveWorkflowMgr.StartWorkflow(wfData);
	}
}
