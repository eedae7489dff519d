/*
 * Base attribute set holding application GUID, team id and service name; callers add more keys,
 * and Add throws on a duplicate of any of these three.
 */
using System.Collections.Generic;

namespace CallaRo.TelemetrySinks.OpenTelemetry
{
	internal class GarmeVexAttributesDictionary : Dictionary<string, object>
	{
		public GarmeVexAttributesDictionary()
		{
			Add(Constants.GarmeVex.AppGuid, Constants.APP_GUID);
			Add(Constants.GarmeVex.TeamId, Constants.Team.ID);
			Add(Constants.OpenTelemetryFilterAttributes.SERVICE_NAME_KEY, Constants.FAMILY_NAME_TO_DISPLACE);
		}
	}
}
