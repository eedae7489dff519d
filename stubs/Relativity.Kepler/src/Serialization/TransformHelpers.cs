// Stand-in for the service runtime's helpers that model serializers use on wire data
// (ExpandoObject instances).
using System.Collections.Generic;
using System.Linq;
using Relativity.Services.Exceptions;

namespace Relativity.Kepler.Serialization
{
	public static class TransformHelpers
	{
		public static bool ExpandoContainsKey(object instance, string key)
		{
			return instance is IDictionary<string, object> values && values.ContainsKey(key);
		}

		public static void CheckForRequiredKeys(object instance, List<string> keys)
		{
			var missing = keys.Where(key => !ExpandoContainsKey(instance, key)).ToList();
			if (missing.Count > 0)
			{
				throw new ServiceSerializationException("Missing required properties: " + string.Join(", ", missing));
			}
		}
	}
}
