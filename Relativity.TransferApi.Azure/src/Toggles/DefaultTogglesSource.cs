/*
 * Supplies a fixed set of toggles, with timeout retry and file telemetry enabled and quality check
 * disabled; each enumeration builds new instances.
 */
using System.Collections.Generic;
using Relativity.TransferApi.Core.Interfaces.Toggles;
using Relativity.TransferApi.Interfaces.Toggles;

namespace Relativity.TransferApi.Azure.Toggles
{
	internal class DefaultTogglesSource : ITogglesSource
	{
		public IEnumerable<FeatureToggle> FeatureToggles => new FeatureToggle[]
		{
			new HttpRequestsTimeoutRetryFeature(true),
			new QualityCheckFeature(false),
			new FileTelemetryFeature(true),
		};
	}
}
