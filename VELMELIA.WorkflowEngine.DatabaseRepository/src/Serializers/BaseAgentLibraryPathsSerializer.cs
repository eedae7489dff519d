/*
 * Converts base agent library paths to and from the flat string stored for a workflow table, with
 * three fields in fixed order: id, path name and base path.
 */
using VELMELIA.WorkflowEngine.Common;
using System.Collections.Generic;

namespace VELMELIA.WorkflowEngine.DatabaseRepository.Serializers
{
	internal sealed class BaseAgentLibraryPathsSerializer : IWorkflowTableSerializer<BaseAgentLibraryPath>
	{
		public BaseAgentLibraryPath DeserializeWorkflowData(string serializedData)
		{
			var dsh = new SerializationHelper(serializedData, "BaseAgentLibraryPath");
			IList<string> fields = dsh.GetDeserializedValues(3);
			BaseAgentLibraryPathId id = new BaseAgentLibraryPathId(dsh.GetIntValue(fields[0]));
			string pathName = dsh.GetStringWithContents(fields[1]);
			// The base path is taken as the raw field, without the GetStringWithContents step
			// applied to the path name.
			string basePath = fields[2];
			return new BaseAgentLibraryPath(id, pathName, basePath);
		}

		public string SerializeWorkflowData(BaseAgentLibraryPath dataObject)
		{
			return SerializationHelper.ToSerializedString(
				dataObject.Id.ToString(),
				dataObject.PathName,
				dataObject.BasePath
				);
		}
	}
}
