/*
 * Converts agent application version records to and from the flat string stored for a workflow
 * table, using SerializationHelper to split and parse fields. Both directions handle four fields
 * in one fixed order: id, application name, version and latest-version flag.
 */
using VELMELIA.WorkflowEngine.Common;
using System.Collections.Generic;

namespace VELMELIA.WorkflowEngine.DatabaseRepository.Serializers
{
	internal sealed class AgentApplicationVersionSerializer : IWorkflowTableSerializer<AgentApplicationVersionData>
	{
		public AgentApplicationVersionData DeserializeWorkflowData(string serializedData)
		{
			var dsh = new SerializationHelper(serializedData, "AgentApplicationVersionData");
			// The indexes here must match the argument order in SerializeWorkflowData, or a round
			// trip puts values into the wrong fields.
			IList<string> fields = dsh.GetDeserializedValues(4);
			AgentApplicationVersionId id = new AgentApplicationVersionId(dsh.GetIntValue(fields[0]));
			string applicationName = dsh.GetStringWithContents(fields[1]);
			string version = dsh.GetStringWithContents(fields[2]);
			bool isLatestVersion = dsh.GetBoolValue(fields[3]);
			return new AgentApplicationVersionData(id, applicationName, version, isLatestVersion);
		}

		public string SerializeWorkflowData(AgentApplicationVersionData dataObject)
		{
			return SerializationHelper.ToSerializedString(
				dataObject.Id.ToString(),
				dataObject.ApplicationName,
				dataObject.Version,
				dataObject.IsLatestVersion.ToString()
				);
		}
	}
}
