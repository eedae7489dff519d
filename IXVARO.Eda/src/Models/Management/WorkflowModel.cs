/*
 * Carries a workflow's type, engine id, processing session and queue/execute flags; the flags
 * default to true until CreateWorkflow sets them.
 */
namespace IXVARO.Eda.Models.Management;

using VELMELIA.WorkflowEngine.Common;
using IXVARO.EdaData;

public class WorkflowModel
{
	public WorkflowModel(DefinedWorkflowType workflowType)
	{
		WorkflowType = workflowType;
	}

	public bool CanExecute { get; set; } = true;

	public bool CanQueueWork { get; set; } = true;

	public int ProcessingSessionId { get; set; }

	public WorkflowId WorkflowId { get; set; }

	public DefinedWorkflowType WorkflowType { get; }

	public override bool Equals(object obj)
	{
		var workflowModel = obj as WorkflowModel;

		return workflowModel != null && workflowModel.WorkflowType == this.WorkflowType && workflowModel.WorkflowId == this.WorkflowId;
	}

	/// <summary>
	/// Hashing only the type stays consistent with Equals, since equal models always share a type.
	/// </summary>
	public override int GetHashCode()
	{
		return this.WorkflowType.GetHashCode();
	}
}
