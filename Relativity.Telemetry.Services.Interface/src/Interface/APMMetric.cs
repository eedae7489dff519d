/*
 * Pairs a metric name with a dictionary of custom data that starts empty rather than null.
 */
using System.Collections.Generic;

namespace Relativity.Telemetry.Services.Interface
{
	public class APMMetric
	{
		private Dictionary<string, object> _customData = new Dictionary<string, object>();

		public string Name { get; set; }


		public Dictionary<string, object> CustomData
		{
			get => _customData;
			set => _customData = value;
		}
	}
}
